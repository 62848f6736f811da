/*
 * Moves the VFX object toward a point on its caster each frame and eases there by a damping
 * factor. The point is the caster's center, the center plus the bottom offset, or the shadow
 * position.
 */
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(VFX))]
public class VFXFollowCaster : MonoBehaviour
{
    public enum EFollowPosition { Center, Bottom, Shadow, }

    [SerializeField]
    private EFollowPosition followType;
    [SerializeField]
    private Vector3 targetOffset;
    [SerializeField]
    private float damping;
    private VFX parentVfx;

    private void Awake() {
        parentVfx = GetComponent<VFX>();

        if (parentVfx == null) {
            Destroy(this);
        }
    }

    private void Update()
    {
        // Covers 1 - damping of the remaining gap each frame: damping 0 snaps to the target, 0.8
        // moves a fifth of the way, and 1 never moves.
        transform.position = Vector3.Lerp(transform.position, GetTargetPosition(), 1 - damping);
    }

    private Vector3 GetTargetPosition()
    {
        switch (followType)
        {
            case EFollowPosition.Bottom:
            {
                return parentVfx.Caster.GetCenterPosition() + parentVfx.Caster.GetBottomOffset();
            }
            case EFollowPosition.Shadow:
            {
                return parentVfx.Caster.MonsterShadow.transform.position;
            }

            case EFollowPosition.Center:
            default:
            {
                return parentVfx.Caster.GetCenterPosition();
            }
        }
    }

    private void OnValidate() {
        // Keeps the inspector value in 0..1 so the lerp factor never leaves that range.
        damping = Mathf.Clamp01(damping);
    }
}
