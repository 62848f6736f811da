/*
 * Drives the "_DistortionAmount" float on a monster sprite's material over time. After a delay it
 * samples an animation curve, and it resets the value to zero once the duration has passed. Update
 * advances a shared timer and UpdateDistortion reads it, either for the caster or a single target,
 * or for each monster of a list with a staggered start.
 */
using UnityEngine;

public class VFXDistortionEffect : MonoBehaviour
{
    public enum TargetType { Target, Caster }

    [Header("Settings")]
    public float Delay;
    public float PerMonsterDelay;
    public TargetType Type;
    public float Duration = 0.25f;
    public AnimationCurve DistortionAmount;

    [Space(5)]
    [Header("References")]
    public VFX ParentVFX;

    /// <summary>
    /// Seconds since the component started; Delay, PerMonsterDelay and Duration are all measured
    /// against it.
    /// </summary>
    private float timer;

    protected virtual void Start() {
        UpdateDistortion();
    }

    protected virtual void Update() {
        timer += Time.deltaTime;

        UpdateDistortion();
    }

    private void UpdateDistortion()
    {
        // A Caster type takes this branch whatever the target is; a Target type takes it only when
        // the target is a single Monster.
        if (ParentVFX.Target is Monster || Type == TargetType.Caster)
        {
            if (timer < Delay) {
                return;
            }

            var spriteRenderer = (Type == TargetType.Target ? (Monster)ParentVFX.Target : ParentVFX.Caster).GetComponent<SpriteRenderer>();

            if (spriteRenderer == null) {
                return;
            }

            // Reading .material gives the renderer its own material instance, so the value changes
            // only this sprite.
            var material = spriteRenderer.material;

            if (timer >= Delay + Duration) {
                material.SetFloat("_DistortionAmount", 0f);
            }
            else
            {
                // Normalised progress: Delay 0.1, Duration 0.25 and timer 0.2 give 0.4 as the
                // curve input.
                var healthBarTimer = (timer - Delay) / Duration;

                material.SetFloat("_DistortionAmount", DistortionAmount.Evaluate(healthBarTimer));
            }
        }
        else if (ParentVFX.Target is MonsterList monsterList)
        {
            for (var i = 0; i < monsterList.Monsters.Count; i++) {
                // Monster i starts PerMonsterDelay*i later; with PerMonsterDelay 0.1 the third
                // monster (i 2) waits Delay plus 0.2.
                if (timer < Delay + (PerMonsterDelay * i)) {
                    continue;
                }

                var spriteRenderer = monsterList.Monsters[i].GetComponent<SpriteRenderer>();

                if (spriteRenderer == null) {
                    continue;
                }

                var material = spriteRenderer.material;

                if (timer >= Delay + (PerMonsterDelay * i) + Duration) {
                    material.SetFloat("_DistortionAmount", 0f);
                }
                else
                {
                    var healthBarTimer = (timer - Delay - (PerMonsterDelay * i)) / Duration;

                    material.SetFloat("_DistortionAmount", DistortionAmount.Evaluate(healthBarTimer));
                }
            }
        }
    }
}
