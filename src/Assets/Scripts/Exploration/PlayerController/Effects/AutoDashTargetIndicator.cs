/*
 * Shows an after-image particle trail for an automatic dash and moves the camera target while it
 * plays. StartPlayingAnimation picks a sprite, a rotation and an offset for the direction, places
 * the particles MaxOffset units behind that direction, and mirrors left-to-right cases by flipping
 * the x offset and the renderer. It returns early if the same direction and mirroring are already
 * playing, and StopPlayingAnimation clears that state so the next start always applies again.
 */
using UnityEngine;

public class AutoDashTargetIndicator : MonoBehaviour
{
    [Header("Settings")]
    public float MaxOffset = 7.5f;
    [Header("References - Self")]
    public ParticleSystem AfterImageParticles;
    public CameraTarget CameraTarget;
    [Header("References - Assets")]
    public Sprite SpriteUp;
    public Sprite SpriteUpDiagonal;
    public Sprite SpriteRight;
    public Sprite SpriteDownDiagonal;
    public Sprite SpriteDown;

    private PlayerMovementController.EDirection currentDirection;
    private bool isMirrored;
    private bool isPlaying;

    public void StartPlayingAnimation(PlayerMovementController.EDirection direction, bool mirror)
    {
        // Skip if already playing in correct direction
        if (isPlaying && direction == currentDirection && mirror == isMirrored) return;
        // The new state is stored before the switch, so the branches below read the incoming
        // mirror value through isMirrored.
        isPlaying = true;
        currentDirection = direction;
        isMirrored = mirror;

        var textureSheetAnim = AfterImageParticles.textureSheetAnimation;
        float rotateZ = 0f;
        Vector3 spriteOffset = Vector3.zero;
        
        switch(direction)
        {
            case PlayerMovementController.EDirection.Top:
                textureSheetAnim.SetSprite(0, SpriteUp);
                rotateZ = 90f;
                // The trail sits opposite the dash direction: an upward dash places it MaxOffset
                // units below.
                spriteOffset = MaxOffset * Vector3.down;
                break;
            case PlayerMovementController.EDirection.TopDiagonal:
                textureSheetAnim.SetSprite(0, SpriteUpDiagonal);

                // The diagonal is normalized so its length equals MaxOffset: with 7.5 the offset
                // is about (-5.3, -5.3, 0) instead of (-7.5, -7.5, 0).
                spriteOffset = MaxOffset * new Vector3(-1,-1,0).normalized;

                if (isMirrored)
                {
                    rotateZ = 315f;
                    // Mirroring changes only the x component, giving about (5.3, -5.3, 0), and
                    // turns the rotation from 225 to 315 degrees.
                    spriteOffset.x *= -1;
                }
                else
                {
                    rotateZ = 225f;
                }
                break;
            case PlayerMovementController.EDirection.Horizontal:
                textureSheetAnim.SetSprite(0, SpriteRight);

                // An unmirrored horizontal dash uses the right-facing sprite with the trail to the
                // left, so it moves right; mirroring moves the trail to +7.5 and rotates it 180
                // degrees.
                spriteOffset = MaxOffset * Vector3.left;
                if (isMirrored)
                {
                    rotateZ = 180f;
                    spriteOffset.x *= -1;
                }
                else
                {
                    rotateZ = 0f;
                }
                break;
            case PlayerMovementController.EDirection.DownDiagonal:
                textureSheetAnim.SetSprite(0, SpriteDownDiagonal);

                spriteOffset = MaxOffset * new Vector3(-1,1,0).normalized;

                if (isMirrored)
                {
                    rotateZ = 45f;
                    spriteOffset.x *= -1;
                }
                else
                {
                    rotateZ = 135f;
                }
                break;
            case PlayerMovementController.EDirection.Down:
                textureSheetAnim.SetSprite(0, SpriteDown);

                spriteOffset = MaxOffset * Vector3.up;
                rotateZ = 270f;
                break;

            default:
                // For an unknown direction the rotation and offset stay zero and the particles
                // still play with whatever sprite they already had.
                Debug.LogWarning($"WARNING - Auto Dash Target Indicator is set to unknown direction {direction}");
                break;

        }
        
        AfterImageParticles.transform.localEulerAngles = new Vector3(0f,0f,rotateZ);
        AfterImageParticles.transform.localPosition = spriteOffset;

        ParticleSystemRenderer particleRenderer = AfterImageParticles.GetComponent<ParticleSystemRenderer>();
        if (!isMirrored)
        {
            // A flip of 1 on x mirrors each particle sprite horizontally to match the mirrored
            // offset and rotation.
            particleRenderer.flip = Vector3.zero;
        }
        else
        {
            particleRenderer.flip = new Vector3(1, 0, 0);
        }
        
        AfterImageParticles.Play();

        CameraTarget.Activate();
    }

    public void StopPlayingAnimation()
    {
        isPlaying = false;
        AfterImageParticles.Stop();
        CameraTarget.Deactivate();
    }
}
