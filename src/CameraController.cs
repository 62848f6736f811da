/*
 * A single camera controller that persists across scenes and drives whichever Cinemachine virtual
 * camera the brain has made active. Whenever the brain activates a camera, UpdateCameraReferences
 * caches that camera, its framing transposer, its impulse listener, its lookahead time and its
 * orthographic size. Follow, move, zoom and lookahead methods then work on these cached
 * references, and several of them assume the references are not null. Moves, zooms and lookahead
 * changes run as coroutines; a move switches the transposer off while it runs. The game is
 * rendered into a render texture that keeps the reference aspect ratio, and the UI camera viewport
 * is letterboxed to match. Whenever the screen size changes, that texture is rebuilt.
 */
using System.Collections;
using UnityEngine;
using Cinemachine;
using UnityEngine.Events;
using UnityEngine.Scripting;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// The first Awake sets this; any later instance destroys itself.
    /// </summary>
    public static CameraController Instance { get; private set; }

    [Header("Settings")]
    public AnimationCurve PositionBlendCurve;
    public AnimationCurve ScaleBlendCurve;

    [Header("References")]
    public CinemachineBrain CameraBrain;
    public CameraTargetGroupHandler CameraTargetGroup;
    public Camera GameCamera;
    public Camera UiCamera;
    public Transform UiParent;
    public SpriteRenderer GameCameraDisplay;
    public GameObject WwiseListener;
    public WwiseAmbiencePlayer WwiseAmbiencePlayer;

    public Vector2 ReferenceResolution = new Vector2(640f, 360f);

    private float baseOrthographicSize;
    private float currentOrthographicSize;

    private float baseLookaheadTime;
    private float currentLookaheadTime;

    private Vector2 gameResolution = Vector2.zero;

    private CinemachineVirtualCamera activeVirtualCamera;
    private CinemachineVirtualCamera tempVirtualCamera;

    private CinemachineFramingTransposer transposer;
    private CinemachineImpulseListener impulseListener;
    private Coroutine lookaheadRoutine;
    private RenderTexture gameRenderTexture;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            // Destroy takes effect only at the end of the frame, so disabling the component stops
            // the duplicate from running Update until then.
            enabled = false;
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        
        Initialize();
    }

    private void Initialize()
    {
        // This global flag is set to 1 on startup and back to 0 in OnDisable.
        Shader.SetGlobalFloat("_WindIsActive", 1f);
        // The vector holds the reference size followed by its reciprocals. For 640x360 that is
        // (640, 360, 0.0015625, about 0.00278).
        Shader.SetGlobalVector(CustomShaderReferences.ReferenceScreenSize, new Vector4(ReferenceResolution.x, ReferenceResolution.y, 1f / ReferenceResolution.x, 1f / ReferenceResolution.y));

        // Zoom factors are always measured against this starting size of the game camera.
        baseOrthographicSize = GameCamera.orthographicSize;
        currentOrthographicSize = baseOrthographicSize;

        // Until the brain first activates a camera, activeVirtualCamera and transposer stay null,
        // so the follow and zoom calls do nothing or fail.
        CameraBrain.m_CameraActivatedEvent.AddListener((cam1, cam2) =>
        {
            UpdateCameraReferences();
        });

        AdjustGameCamera();
    }

    private void OnDisable()
    {
        Shader.SetGlobalFloat("_WindIsActive", 0f);
    }

    private void Update()
    {
        // gameResolution records the size the last texture was built for, so any window resize
        // leads to a rebuild on the next frame.
        if (Screen.width != gameResolution.x || Screen.height != gameResolution.y) AdjustGameCamera();
    }

    public void AdjustSettingForScene(ESceneType sceneType)
    {
        // Only these four scene types follow the target group, and they snap to it straight away;
        // every other scene type clears Follow.
        if (sceneType == ESceneType.Exploration || sceneType == ESceneType.RestSite || sceneType == ESceneType.PilgrimsRest || sceneType == ESceneType.Tutorial)
        {
            StartFollowingTarget(true);
        }
        else
        {
            StopFollowingTarget();
        }
    }

    public Vector3 GetCurrentCameraPosition()
    {
        // There is no null check, so this throws if no virtual camera has been activated yet.
        return activeVirtualCamera.transform.position;
    }
    
    /// <summary>
    /// Nothing happens unless both a virtual camera and its framing transposer have been cached.
    /// </summary>
    public void StartFollowingTarget(bool forcePosition = false)
    {
        if (activeVirtualCamera != null && transposer != null)
        {
            activeVirtualCamera.Follow = CameraTargetGroup.transform;

            if (forcePosition) StartCoroutine(ForceFollowPosition());
        }
    }

    /// <summary>
    /// The camera and the transposer are placed on the group position, and the transposer is
    /// switched off for one frame so it does not move the camera during that frame. Once it is back
    /// on, the position is forced again.
    /// </summary>
    private IEnumerator ForceFollowPosition()
    {
        activeVirtualCamera.ForceCameraPosition(CameraTargetGroup.transform.position, Quaternion.identity);
        transposer.ForceCameraPosition(CameraTargetGroup.transform.position, Quaternion.identity);
        transposer.enabled = false;
        yield return null;
        transposer.enabled = true;
        activeVirtualCamera.ForceCameraPosition(CameraTargetGroup.transform.position, Quaternion.identity);
    }

    public void StopFollowingTarget()
    {
        if (activeVirtualCamera != null)
        {
            activeVirtualCamera.Follow = null;
        }
    }

    public void OverrideFollowTarget(Transform target)
    {
        if (activeVirtualCamera != null)
        {
            activeVirtualCamera.Follow = target;
        }
    }

    /// <summary>
    /// The argument order here is weight, radius, target, which differs from the handler's target,
    /// weight, radius.
    /// </summary>
    public void AddOrUpdateFollowTarget(float weight, float radius, Transform target)
    {
        CameraTargetGroup.AddOrUpdateTarget(target, weight, radius);
    }

    public void RemoveFollowTarget(Transform target)
    {
        CameraTargetGroup.RemoveTarget(target);
    }

    public Coroutine MoveToPosition(Vector3 targetPosition, float duration, bool useBlendCurve = true, bool useUnscaledTime = false)
    {
        // The move starts from wherever the active virtual camera is now.
        return BlendBetweenPositions(activeVirtualCamera.transform.position, targetPosition, duration, useBlendCurve, useUnscaledTime);
    }

    public Coroutine BlendBetweenPositions(Vector3 startPosition, Vector3 targetPosition, float duration, bool useBlendCurve = true, bool useUnscaledTime = false)
    {
        return StartCoroutine(MoveCameraOverTime(startPosition, targetPosition, duration, useBlendCurve, useUnscaledTime));
    }

    /// <summary>
    /// Both positions take the camera's current z, so only x and y are interpolated. The transposer
    /// is off during the move so it cannot fight the manual positioning, and at the end it is
    /// forced to the target so that following resumes from there.
    /// </summary>
    private IEnumerator MoveCameraOverTime(Vector3 startPosition, Vector3 targetPosition, float duration, bool useBlendCurve, bool useUnscaledTime)
    {
        startPosition.z = activeVirtualCamera.transform.position.z;
        targetPosition.z = startPosition.z;

        if (transposer != null)
        {
            transposer.enabled = false;
        }

        float timer = 0;
        // If the duration is zero or less, the loop is skipped and the camera snaps straight to
        // the target. The timer advances after the yield, so the first frame uses t = 0. For
        // example, with duration 2 and a linear curve, a timer of 1 places the camera at the
        // midpoint.
        while (timer < duration)
        {
            float t = useBlendCurve ? PositionBlendCurve.Evaluate(timer / duration) : (timer / duration);
            activeVirtualCamera.transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            yield return null;
            // With unscaled time, the move still runs while Time.timeScale is 0.
            timer += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
        }

        activeVirtualCamera.transform.position = targetPosition;

        if (transposer != null)
        {
            transposer.ForceCameraPosition(targetPosition, Quaternion.identity);
            transposer.enabled = true;
        }
    }

    /// <summary>
    /// The factor is relative to the base size, not to the current size. With a base of 10, a
    /// factor of 0.5 always ends at 5, even if the camera is already zoomed.
    /// </summary>
    public Coroutine Zoom(float zoomFactor, float duration, bool useBlendCurve = true)
    {
        return StartCoroutine(ChangeZoomOverTime(zoomFactor, duration, useBlendCurve));
    }

    private IEnumerator ChangeZoomOverTime(float zoomFactor, float duration, bool useBlendCurve = true)
    {
        float timer = 0;
        float targetSize = baseOrthographicSize * zoomFactor;
        float startSize = currentOrthographicSize;
        while (timer < duration)
        {
            float t = useBlendCurve ? ScaleBlendCurve.Evaluate(timer / duration) : (timer / duration);
            currentOrthographicSize = Mathf.Lerp(startSize, targetSize, t);
            activeVirtualCamera.m_Lens.OrthographicSize = currentOrthographicSize;

            if (transposer != null)
            {
                // Setting the minimum and maximum ortho size to the same value stops the
                // transposer's group framing from resizing the lens during the zoom.
                transposer.m_MinimumOrthoSize = currentOrthographicSize;
                transposer.m_MaximumOrthoSize = currentOrthographicSize;
            }

            yield return null;
            // Zoom always uses scaled time, unlike MoveCameraOverTime.
            timer += Time.deltaTime;
        }

        currentOrthographicSize = targetSize;
        activeVirtualCamera.m_Lens.OrthographicSize = currentOrthographicSize;

        if (transposer != null)
        {
            transposer.m_MinimumOrthoSize = currentOrthographicSize;
            transposer.m_MaximumOrthoSize = currentOrthographicSize;
        }
    }

    /// <summary>
    /// Any running transition is stopped first so it cannot overwrite the new value on a later
    /// frame.
    /// </summary>
    public void OverwriteLookaheadTime(float time)
    {
        if (lookaheadRoutine != null)
        {
            StopCoroutine(lookaheadRoutine);
            lookaheadRoutine = null;
        }

        currentLookaheadTime = time;
        transposer.m_LookaheadTime = time;
    }

    public void ReturnToNormalLookaheadTime(float delay, float transitionDuration)
    {
        // Only when the delay and the duration are both zero or less does the value snap back at
        // once. If either is positive, a transition coroutine starts from the current value.
        if (delay <= 0 && transitionDuration <= 0)
        {
            currentLookaheadTime = baseLookaheadTime;
            transposer.m_LookaheadTime = baseLookaheadTime; 
            return;
        }

        lookaheadRoutine = StartCoroutine(TransitionLookaheadTime(currentLookaheadTime, baseLookaheadTime, delay, transitionDuration));
    }

    private IEnumerator TransitionLookaheadTime(float start, float target, float delay, float duration)
    {
        // WaitForSeconds uses scaled time, so the delay stretches or pauses along with
        // Time.timeScale.
        yield return new WaitForSeconds(delay);

        float timer = 0;
        while (timer < duration)
        {
            // Unlike moves and zooms, this transition is linear and uses no curve.
            float t = timer / duration;
            currentLookaheadTime = Mathf.Lerp(start, target, t);
            transposer.m_LookaheadTime = currentLookaheadTime;
            yield return null;
            timer += Time.deltaTime;
        }

        currentLookaheadTime = target;
        transposer.m_LookaheadTime = target;
        lookaheadRoutine = null;
    }

    [System.Obsolete("AddShakeEvent is deprecated. Use AddImpulse instead.")]
    public void AddShakeEvent(ShakeEventData data, Vector3 position)
    {
        // The data fields are copied onto a default impulse, and the amplitude is then used as the
        // strength.
        var impulse = GetDefaultImpulse();
        impulse.m_FrequencyGain = data.Frequency;
        impulse.m_ImpulseDuration = data.Duration;
        impulse.m_CustomImpulseShape = data.BlendOverLifetime;
        AddImpulse(impulse, data.Amplitude, position);
    }

    [System.Obsolete("AddShakeEvent is deprecated. Use AddImpulse instead.")]
    public void AddShakeEvent(float amplitude, float frequency, float duration, AnimationCurve blendOverLifetime, Vector3 position)
    {
        var impulse = GetDefaultImpulse();
        impulse.m_FrequencyGain = frequency;
        impulse.m_ImpulseDuration = duration;
        impulse.m_CustomImpulseShape = blendOverLifetime;
        AddImpulse(impulse, amplitude, position);
    }

    public void AddImpulse(CinemachineImpulseDefinition impulse, float impulseStrength, Vector3 position)
    {
        // The impulse velocity is a random point inside the unit sphere scaled by the strength.
        // Its direction varies, and its length is anywhere up to the strength.
        impulse.CreateEvent(position, Random.insideUnitSphere * impulseStrength);
    }

    private CinemachineImpulseDefinition GetDefaultImpulse()
    {
        // The empty custom curve is only a placeholder; both AddShakeEvent overloads replace it
        // with the caller's curve.
        return new CinemachineImpulseDefinition()
        {
            m_ImpulseChannel = 1,
            m_ImpulseShape = CinemachineImpulseDefinition.ImpulseShapes.Custom,
            m_CustomImpulseShape = new AnimationCurve(),
            m_ImpulseDuration = 0.2f,
            m_ImpulseType = CinemachineImpulseDefinition.ImpulseTypes.Uniform,
            m_DissipationDistance = 100f,
            m_DissipationRate = 0.25f,
            m_PropagationSpeed = 343f
        };
    }
    
    public void SetScreenShakeEnabled(bool enabled)
    {
        // A listener exists only if the active virtual camera has one, so this call is ignored
        // until such a camera is active.
        if (impulseListener == null) return;
        impulseListener.enabled = enabled;
    }

    /// <summary>
    /// The texture keeps the reference aspect ratio by shrinking whichever dimension is too large.
    /// For a 2560x1080 screen against 640x360, the aspect ratios are 2.370 and 1.778, so the
    /// texture is 2560 × 0.75 = 1920 by 1080.
    /// </summary>
    private void AdjustGameCamera()
    {
        float targetAspectRatio = ReferenceResolution.x / ReferenceResolution.y;
        float currentAspectRatio = (float)Screen.width / (float)Screen.height;

        RenderTexture targetTexture;
        if (currentAspectRatio > targetAspectRatio)
        {
            // Window is wider than the target aspect ratio
            targetTexture = new RenderTexture((int)(Screen.width * (targetAspectRatio / currentAspectRatio)), Screen.height, 32, UnityEngine.Experimental.Rendering.DefaultFormat.HDR);
        }
        else if (currentAspectRatio < targetAspectRatio)
        {
            // Window is taller than the target aspect ratio
            targetTexture = new RenderTexture(Screen.width, (int)(Screen.height * (currentAspectRatio / targetAspectRatio)), 32, UnityEngine.Experimental.Rendering.DefaultFormat.HDR);
        }
        else
        {
            // Window is exactly the target aspect ratio
            targetTexture = new RenderTexture(Screen.width, Screen.height, 32, UnityEngine.Experimental.Rendering.DefaultFormat.HDR);
        }

        GameCamera.targetTexture = targetTexture;
        // The new texture is assigned before the old one is destroyed, so the camera never points
        // at a destroyed texture.
        if (gameRenderTexture != null) Destroy(gameRenderTexture);
        gameRenderTexture = targetTexture;

        Shader.SetGlobalTexture(Shader.PropertyToID("_MainCameraTexture"), targetTexture);

        GameCameraDisplay.size = ReferenceResolution;

        gameResolution = new Vector2(Screen.width, Screen.height);

        // This ratio decides the UI letterbox. At 1920x1200 it is 1.6 / 1.778 = 0.9, which gives a
        // full-width viewport with height 0.9 at y = 0.05. At 2560x1080 it is 1.333, which gives a
        // full-height viewport with width 0.75 at x = 0.125.
        var currentSize = currentAspectRatio / targetAspectRatio;

        if (currentSize < 1f)
        {
            //HORIZONTAL
            Rect nRect = UiCamera.rect;
            nRect.width = 1f;
            nRect.height = currentSize;
            nRect.x = 0;
            nRect.y = (1f - currentSize) / 2f;
            UiCamera.rect = nRect;
        }
        else
        {
            //VERTICAL
            var height = 1f / currentSize;
            Rect nRect = UiCamera.rect;
            nRect.width = height;
            nRect.height = 1f;
            nRect.x = (1f - height) / 2f;
            nRect.y = 0f;
            UiCamera.rect = nRect;
        }
    }

    private void UpdateCameraReferences()
    {
        // The active camera must be a CinemachineVirtualCamera for this cast to succeed; if the
        // brain has no active camera, the result is null.
        activeVirtualCamera = (CinemachineVirtualCamera)CameraBrain.ActiveVirtualCamera;

        if (activeVirtualCamera != null)
        {
            transposer = activeVirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();

            if (transposer == null)
            {
                // Without a framing transposer, the lookahead values fall back to zero.
                baseLookaheadTime = 0f;
                currentLookaheadTime = 0f;
            }
            else
            {
                baseLookaheadTime = transposer.m_LookaheadTime;
                currentLookaheadTime = transposer.m_LookaheadTime;
            }

            // The current size is taken from the new camera, so the next zoom starts from that
            // camera's lens.
            currentOrthographicSize = activeVirtualCamera.m_Lens.OrthographicSize;

            impulseListener = activeVirtualCamera.GetComponent<CinemachineImpulseListener>();

            if (impulseListener != null)
            {
                // A new camera's listener is switched to match the player's screen-shake setting.
                impulseListener.enabled = ScreenSettingsController.Instance.IsScreenShakeEnabled;
            }
        }
        else
        {
            transposer = null;
        }
    }
}
