/*
 * Provides entry points that animation events call during the start-of-run sequence to move the
 * camera target, start a post-processing tween, queue camera shakes and switch on extra effects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class StartOfRunAnimator : MonoBehaviour
{
    [Header("References - Self")]
    [SerializeField] private Transform playerCameraTarget;

    [Header("Settings")]
    [SerializeField] private PositionTweenData cameraMovementUp;
    [SerializeField] private PositionTweenData cameraMovementDown;
    [SerializeField] private PostProcessingTweenData postProcessingTween;
    [SerializeField] private CinemachineScreenShakeData[] screenShake;

    [SerializeField] private GameObject extraVFX;


    #region Animator Keyframes
    public void StartOfRunAnimator_MoveCameraUp()
    {
        PositionTween.StartTween(playerCameraTarget.gameObject, cameraMovementUp);
    }

    public void StartOfRunAnimator_MoveCameraDown()
    {
        PositionTween.StartTween(playerCameraTarget.gameObject, cameraMovementDown);
    }

    public void StartOfRunAnimator_PostProcessingAnimation()
    {
        PostProcessingController.Instance.AddPostProcessingTween(postProcessingTween);
    }

    public void StartOfRunAnimator_QueueScreenShakes()
    {
        // All shakes start together, so each Delay counts from this call rather than from the
        // previous shake.
        foreach (var data in screenShake)
        {
            StartCoroutine(PlayScreenShake(data));
        }
    }
    #endregion

    IEnumerator PlayScreenShake(CinemachineScreenShakeData data)
    {
        yield return new WaitForSeconds(data.Delay);
        // The impulse originates at the camera target's position when the delay ends, not when it
        // was queued. The coroutine stops if this object is deactivated first.
        CameraController.Instance.AddImpulse(data.Impulse, data.Strength, playerCameraTarget.position);
    }


    // Event fired by animation to start intro scene VFX
    public void AnimStartIntroVfx()
    {
        extraVFX.SetActive(true);
    }
}
