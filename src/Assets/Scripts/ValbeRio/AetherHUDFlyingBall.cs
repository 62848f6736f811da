/*
 * Moves one spawned aether ball along an arc from its start to a HUD position and then destroys
 * it. Fly must be called once after instantiation: it stores the endpoints and starts
 * AnimateFlight. That coroutine waits for delay, plays the move sound, positions the ball every
 * frame, then plays the add sound and destroys the ball.
 */
using AK.Wwise;
using TMPro;
using UnityEngine;

public class AetherHUDFlyingBall : MonoBehaviour {

    [Header("Animation Settings")]
    public AnimationCurve OffsetY;
    public AnimationCurve PositionLerp;
    public Vector3 PositionOffset;
    public float MaxOffset = 100;
    public float MaxRandomOffset = 10;
    public float delay = 0;

    public TextMeshPro TextElement;
    public AK.Wwise.Event aetherMoveSfx;
    public AK.Wwise.Event aetherAddSfx;

    private Vector3 start;
    private Vector3 end;

    public void Fly(Vector3 startPos, Vector3 endPos, float duration)
    {
        start = startPos + PositionOffset;
        end = endPos;
        TextElement.gameObject.SetActive(GameSettingsController.Instance.AccessibilityColorblindAether);
        StartCoroutine(AnimateFlight(duration));
    }

    private System.Collections.IEnumerator AnimateFlight(float duration)
    {
        float delayTimer = 0;
        float timer = 0;
        float percentage = 0;
        // Arc height varies per ball between MaxOffset - MaxRandomOffset and MaxOffset +
        // MaxRandomOffset.
        float randomOffset = UnityEngine.Random.Range(-MaxRandomOffset, MaxRandomOffset);
        float maxOffset = MaxOffset + randomOffset;

        while (delayTimer < delay) {
            yield return null;
            delayTimer += Time.deltaTime;
        }

        aetherMoveSfx.Post(gameObject);
        while (timer < duration)
        {
            Vector3 normalPos = Vector3.Lerp(start, end, PositionLerp.Evaluate(percentage)); //position when on curve 1
            // OffsetY is evaluated on the eased progress rather than on raw time, so the arc shape
            // follows the ball's position along the line.
            float yOffset = maxOffset * OffsetY.Evaluate(PositionLerp.Evaluate(percentage));//how far from the curve 1 are we ? same initial and finales position, but change in the middle
            var posOffset = normalPos + yOffset * Vector3.up;
            transform.position = posOffset;
            yield return null;
           timer += Time.deltaTime;
            percentage =  timer/duration;
        }

        aetherAddSfx.Post(gameObject);
        Destroy(gameObject);
    }
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawLine(start, end);
    }
}
