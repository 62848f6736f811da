/*
 * Drives the player's particle effects: a looping walk effect picked per terrain each frame,
 * one-shot prefabs spawned by type, and the fast-mode effects. Awake turns the inspector list
 * WalkVfx into a lookup that Update reads through UpdateWalkVfx, and FallbackWalkVfx covers
 * terrain not in it. SpawnVfx and SpawnFollowVfx instantiate the prefab that GetVfxPrefab picks
 * for a type. A negative lifetime leaves the object without an AutoDestroyer so the caller ends
 * it, for example through DeactivateVfx.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// Inspector pair that maps a terrain type to the particle system played while walking on it.
/// </summary>
[Serializable]
public class PlayerWalkVfxData
{
    public TileTerrainType TerrainType;
    public ParticleSystem VfxObject;
}



public class PlayerVfxController : MonoBehaviour
{
    [Header("Player References")]
    [SerializeField] private SpriteRenderer playerRenderer;


    [Header("VFX - Teleport")]

    [SerializeField] private GameObject TeleportAnticipationPrefab;
    [SerializeField] private GameObject TeleportVfxPrefab;
    [SerializeField] private GameObject TeleportImpactPrefab;
    [SerializeField] private GameObject TeleportExplosiveImpactPrefab;
    [SerializeField] private GameObject DashEffectPrefab;

    [Header("VFX - Falling")]

    [SerializeField] private GameObject FallVfxPrefab;

    [Header("VFX - Movement")]

    [SerializeField] private PlayerWalkVfxData[] WalkVfx;
    [SerializeField] private ParticleSystem FallbackWalkVfx;

    [SerializeField] private ParticleSystem StartFastModeEffectPrefab;
    [SerializeField] private ParticleSystem EndFastModeEffectPrefab;
    [SerializeField] private ParticleSystem FastModeVfx;


    private Dictionary<TileTerrainType, ParticleSystem> WalkVfxDictionary;
    private ParticleSystem CurrentWalkVfx;

    private void Awake()
    {
        WalkVfxDictionary = new Dictionary<TileTerrainType, ParticleSystem>();
        foreach (var vfxData in WalkVfx)
        {
            // The first entry for a terrain type wins; later duplicates are logged and skipped.
            if (WalkVfxDictionary.ContainsKey(vfxData.TerrainType))
            {
                Debug.Log($"WARNING - Duplicate terrain type '{vfxData.TerrainType}' for walk vfx");
                continue;
            }

            WalkVfxDictionary.Add(vfxData.TerrainType, vfxData.VfxObject);
        }
    }

    private void Update()
    {
        UpdateWalkVfx();
    }

    #region General Movement

    private void UpdateWalkVfx()
    {
        TileTerrainType terrain = PlayerMovementController.Instance.GetTerrain().Type;
        ParticleSystem vfx = FallbackWalkVfx;
        if (WalkVfxDictionary.ContainsKey(terrain))
        {
            vfx = WalkVfxDictionary[terrain];
        }

        // On a terrain change the old effect is stopped before switching, so it does not keep
        // emitting after the switch.
        if (vfx != CurrentWalkVfx)
        {
            if (CurrentWalkVfx != null)
            {
                CurrentWalkVfx.Stop();
            }
            CurrentWalkVfx = vfx;
        }

        // DisableWalkAnimation stops the effect whatever the movement state. Outside that case,
        // Stop and Play are called only on a change between idle and moving.
        if ((!PlayerMovementController.Instance.IsMoving && CurrentWalkVfx.isPlaying) || PlayerMovementController.Instance.DisableWalkAnimation)
        {
            CurrentWalkVfx.Stop();
            return;
        }

        if (PlayerMovementController.Instance.IsMoving && !CurrentWalkVfx.isPlaying && !PlayerMovementController.Instance.DisableWalkAnimation)
        {
            CurrentWalkVfx.Play();
            return;
        }
    }

    #endregion

    #region Vfx Layers

    public void SetHeightLevel(int level)
    {
        // The true argument includes inactive children. Only renderers under this object change;
        // prefabs spawned by SpawnVfx have no parent and keep their own order. Levels other than 0
        // and 1 leave the order untouched.
        var renderers = gameObject.GetComponentsInChildren<ParticleSystemRenderer>(true);
        foreach (var renderer in renderers)
        {
            switch (level)
            {
                case 0:
                    renderer.sortingOrder = 1;
                    break;
                case 1:
                    renderer.sortingOrder = 2;
                    break;
            }
        }
    }


    #endregion


    #region Spawn Vfx

    public GameObject SpawnVfx(EPlayerVfxType type, Vector3 position, float destroyAfter = 2.0f)
    {
        GameObject prefab = GetVfxPrefab(type);
        GameObject obj = Instantiate(prefab, position, Quaternion.identity);
        // A negative lifetime skips AutoDestroyer, leaving the object's removal to the caller.
        if (destroyAfter < 0.0f)
        {
            return obj;
        }
        obj.AddComponent<AutoDestroyer>().DestroyTimer = destroyAfter;
        return obj;
    }

    public GameObject SpawnVfx(EPlayerVfxType type, Vector3 position, Vector3 lookDirection, float destroyAfter = 2.0f)
    {
        GameObject vfx = SpawnVfx(type, position, destroyAfter);

        // The +90 makes a prefab at zero rotation face down: direction (0,-1) gives 0°, (1,0)
        // gives 90°, (0,1) gives 180°. Only z is replaced; the prefab's x and y angles are kept.
        float angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg + 90;
        Vector3 angles = vfx.transform.rotation.eulerAngles;
        angles.z = angle;

        vfx.transform.localRotation = Quaternion.Euler(angles);
        return vfx;
    }

    // The vfx will follow the provided target and delete itself after a duration or when manually deactivated
    public FollowTarget SpawnFollowVfx(EPlayerVfxType type, Transform followTarget, Vector3 offset)
    {
        // The -1 lifetime means no AutoDestroyer is attached here. An existing FollowTarget on the
        // prefab is reused rather than added twice.
        GameObject vfx = SpawnVfx(type, followTarget.position, offset, -1.0f);
        FollowTarget followComponent = vfx.GetComponent<FollowTarget>();
        if (followComponent == null)
        {
            followComponent = vfx.AddComponent<FollowTarget>();
        }

        followComponent.SetTarget(followTarget);
        followComponent.Offset = offset;
        return followComponent;
    }

    // The vfx will follow the provided target and rotate to match the direction and delete itself after a duration or when manually deactivated
    public FollowTarget SpawnFollowVfx(EPlayerVfxType type, Transform followTarget, Vector3 offset, Vector3 lookDirection)
    {
        // The rotation set below replaces whatever rotation the first overload applied.
        FollowTarget vfx = SpawnFollowVfx(type, followTarget, offset);

        float angle = Mathf.Atan2(lookDirection.y, lookDirection.x) * Mathf.Rad2Deg + 90;
        Vector3 angles = vfx.transform.rotation.eulerAngles;
        angles.z = angle;

        vfx.transform.localRotation = Quaternion.Euler(angles);
        return vfx;
    }


    // Stops and deletes an VFX given its GameObject
    public void DeactivateVfx(GameObject vfxObject)
    {
        var vfx = vfxObject.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem ps in vfx)
        {
            ps.Stop();
        }
        // Stop lets particles already emitted finish while no new ones spawn; the two-second timer
        // then removes the object.
        vfxObject.AddComponent<AutoDestroyer>().DestroyTimer = 2.0f;
    }

    #endregion

    #region Events

    public void StartOfRunVfx()
    {

    }

    public void StartFastMode(Vector2 movementDirection)
    {
        var effect = Instantiate(StartFastModeEffectPrefab, transform.position, Quaternion.identity);
        effect.transform.up = movementDirection;

        // Moving left flips the particle sprite on X, and the sheet frame is set to the player's
        // current sprite so the effect shows that pose.
        effect.GetComponent<ParticleSystemRenderer>().flip = movementDirection.x < 0 ? Vector3.right : Vector3.zero;
        effect.textureSheetAnimation.SetSprite(0, playerRenderer.sprite);

        FastModeVfx.Play();
    }

    public void ContinueFastMode()
    {
        // Only restarts the looping effect; no start prefab is spawned.
        FastModeVfx.Play();
    }

    public void EndFastMode(Vector2 movementDirection)
    {
        var effect = Instantiate(EndFastModeEffectPrefab, transform.position, Quaternion.identity);
        effect.transform.up = movementDirection;

        effect.GetComponent<ParticleSystemRenderer>().flip = movementDirection.x < 0 ? Vector3.right : Vector3.zero;
        effect.textureSheetAnimation.SetSprite(0, playerRenderer.sprite);
        FastModeVfx.Stop();
    }

    #endregion

    #region Assets

    private GameObject GetVfxPrefab(EPlayerVfxType type)
    {
        switch (type)
        {
            case EPlayerVfxType.FallDown:
                return FallVfxPrefab;

            case EPlayerVfxType.TeleportAnticipation:
                return TeleportAnticipationPrefab;

            case EPlayerVfxType.TeleportMovement:
                return TeleportVfxPrefab;

            case EPlayerVfxType.TeleportImpactSoft:
                return TeleportImpactPrefab;

            case EPlayerVfxType.TeleportImpactExplosive:
                return TeleportExplosiveImpactPrefab;
            case EPlayerVfxType.DashEffect:
                return DashEffectPrefab;

            // None and any unlisted type give null.
            default:
            case EPlayerVfxType.None:
                return null;
        }
    }
    #endregion
}
