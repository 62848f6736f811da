/*
 * Plays the end of a purge ball: after FlyDuration it shrinks the sprite's height to nothing over
 * DissolveDuration, waits FinishDuration, then destroys itself.
 */
using UnityEngine;

public class AetherHUDPurgedBall : MonoBehaviour
{
    public float FlyDuration = 0.3f;
    public float DissolveDuration = 1;
    public float FinishDuration = 1;
    public float DelayBeforeAppearing = 0 ;
    public Vector2 OriginalSize = new Vector2(14, 14);
    public SpriteRenderer Sprite;

    private float timer;


    public void Start() {
        StartCoroutine(AnimatePurge());
    }

    private System.Collections.IEnumerator AnimatePurge() {
        //Move To point and Stay
        yield return new WaitForSeconds(FlyDuration);

        //Dissolve //Use Sprite Render and scal it down
        float dissolvePercent = 0;
        while (dissolvePercent < 1) {
            timer += Time.deltaTime;
            // Height falls linearly: with DissolveDuration 1 and OriginalSize 14x14, the sprite is
            // 14 by 10.5 after 0.25 seconds. Sprite.size only takes effect in sliced or tiled draw
            // mode.
            dissolvePercent = timer / DissolveDuration;
            Sprite.size = new Vector2(OriginalSize.x, OriginalSize.y * (1 - dissolvePercent));
            yield return null;
        }
        // Wait
        yield return new WaitForSeconds(FinishDuration);
        // Destroy
        Destroy(gameObject);
    }
}
