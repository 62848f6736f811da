/*
 * Orients a dash particle effect for one of five directions. DecideDirection sets the first
 * texture-sheet sprite and a z rotation from the direction, uses the passed scale to tell right
 * from left, and mirrors the particle renderer on x for leftward dashes.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class VFXDashDirection : MonoBehaviour
{

    [FormerlySerializedAs("DashFXChild")] public GameObject DashFX;

    public Sprite UpDash;
    public Sprite UpDiagonalDash;
    public Sprite RightDash;
    public Sprite DownDiagonalDash;
    public Sprite DownDash;



    /// <summary>
    /// Angles are degrees about z: Top 90, Down 270, Horizontal 0 or 180, TopDiagonal 45 or 135,
    /// DownDiagonal 315 or 225, with the first of each pair used when scale.x is 1; any other
    /// direction leaves angle 0 and the sprite unchanged.
    /// </summary>
    public void DecideDirection(PlayerMovementController.EDirection direction, Vector3 scale)
    {
        var angle = 0f;

        // SetSprite on this struct module still writes through to the particle system.
        var textureSheet = DashFX.GetComponent<ParticleSystem>().textureSheetAnimation;

        switch (direction)
        {
            case PlayerMovementController.EDirection.Top:
                angle = 90f;
                textureSheet.SetSprite(0, UpDash);
                break;

            case PlayerMovementController.EDirection.TopDiagonal:
                textureSheet.SetSprite(0, UpDiagonalDash);
                if (IsMovingRight(scale))
                {
                    angle = 45f;
                }
                else
                {
                    angle = 135f;
                }

                break;

            case PlayerMovementController.EDirection.Horizontal:
                textureSheet.SetSprite(0, RightDash);
                if (IsMovingRight(scale))
                {
                    angle = 0f;
                }
                else
                {
                    angle = 180f;
                }

                break;

            case PlayerMovementController.EDirection.DownDiagonal:
                textureSheet.SetSprite(0, DownDiagonalDash);
                if (IsMovingRight(scale))
                {
                    angle = 315f;
                }
                else
                {
                    angle = 225f;
                }

                break;

            case PlayerMovementController.EDirection.Down:
                textureSheet.SetSprite(0, DownDash);
                angle = 270f;
                break;
        }

        DashFX.transform.Rotate(0f, 0f, angle);
        var dashFxRenderer = DashFX.GetComponent<ParticleSystemRenderer>();
        if (IsMovingRight(scale))
        {
            dashFxRenderer.flip = Vector3.zero;
        }
        else
        {
            // Left dashes reuse the same sprites, mirrored on x.
            dashFxRenderer.flip = new Vector3(1f, 0f, 0f);
        }
    }

    bool IsMovingRight(Vector3 scale)
    {
        // Only an x of exactly 1 counts as right; -1, 2 or 0.5 are all treated as left.
        return scale.x == 1;
    }
}
