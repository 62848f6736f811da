using UnityEngine;

/// <summary>
/// The player's shadow. The animation events of the falling and aether blitz animations hide it (PlayerAnimator.AnimEndShadow);
/// it shows again as soon as the player plays an animation on the ground.
/// </summary>
public class PlayerShadow : MonoBehaviour
{
    public void AnimationCheck(PlayerAnimator.EAnim anim)
    {
        switch (anim)
        {
            case PlayerAnimator.EAnim.Fall:
            case PlayerAnimator.EAnim.AetherBlitzStart:
                break;
            default:
                gameObject.SetActive(true);
                break;
        }
    }
}
