/*
 * Shows a sprite outline on the caster, a single target or each monster of a target list for a
 * time window. It sets the outline flag, thickness and color on the sprite's material. Update
 * advances a timer, and UpdateOutline compares it against Delay, the per-monster stagger and
 * Duration, switching the outline off once the window closes. A fixed color is written only once
 * per sprite, tracked by playCounter, while a gradient is resampled every frame.
 */
using UnityEngine;

public class VFXOutline : MonoBehaviour
{
    public enum TargetType { Target, Caster }

    [Header("Settings")]
    public float Delay;
    public float PerMonsterDelay;
    [Tooltip("Increase the effect duration for earlier monsters so it ends at the same time for all monsters.")]
    public bool AccountPerMonsterDelay;
    public TargetType Type;
    public float Duration = 0.25f;
    public bool UseGradient;
    [DrawIf(nameof(UseGradient), false)]
    public Color OutlineColor = new Color(1, 1, 1, 1);
    [DrawIf(nameof(UseGradient), true)]
    public Gradient OutlineGradient;
    [Range(0, 3)]
    public int OutlineThickness = 1;

    [Space(5)]
    [Header("References")]
    public VFX ParentVFX;

    private float timer;
    /// <summary>
    /// Number of sprites that have received the fixed-color settings, so they are written once
    /// rather than every frame.
    /// </summary>
    private int playCounter;

    protected virtual void Start() {
        UpdateOutline();
    }

    protected virtual void Update() {
        timer += Time.deltaTime;

        UpdateOutline();
    }

    private void UpdateOutline()
    {
        if (ParentVFX.Target is Monster || Type == TargetType.Caster)
        {
            if (timer < Delay) {
                return;
            }

            var spriteRenderer = (Type == TargetType.Target ? (Monster)ParentVFX.Target : ParentVFX.Caster).GetComponent<SpriteRenderer>();

            if (spriteRenderer == null) {
                return;
            }

            var material = spriteRenderer.material;

            // If duration overshot, disable the outline effect
            if (timer >= Delay + Duration) {
                material.SetInt("_ShowOutline", 0);
            }
            else
            {
                // Fixed color: only the first frame inside the window writes the material, and
                // later frames leave it as is.
                if (!UseGradient && playCounter == 0)
                {
                    material.SetInt("_ShowOutline", 1);
                    material.SetFloat("_OutlineThickness", OutlineThickness);
                    material.SetColor("_OutlineColor", OutlineColor);
                    playCounter++;
                }
                else if (UseGradient)
                {
                    // Gradient position: Delay 0.1, Duration 0.25 and timer 0.2 sample the
                    // gradient at 0.4.
                    var barTimer = (timer - Delay) / Duration;
                    barTimer = Mathf.Clamp01(barTimer);

                    material.SetInt("_ShowOutline", 1);
                    material.SetFloat("_OutlineThickness", OutlineThickness);
                    material.SetColor("_OutlineColor", OutlineGradient.Evaluate(barTimer));
                }
            }
        }
        // Update all monsters' outline
        else if (ParentVFX.Target is MonsterList monsterList)
        {
            var monsterCount = monsterList.Monsters.Count;
            for (var i = 0; i < monsterCount; i++)
            {
                // Monster i starts PerMonsterDelay*i after Delay.
                if (timer < Delay + (PerMonsterDelay * i)) {
                    continue;
                }

                var spriteRenderer = monsterList.Monsters[i].GetComponent<SpriteRenderer>();

                if (spriteRenderer == null) {
                    continue;
                }

                var material = spriteRenderer.material;

                // If duration overshot, disable the outline effect
                if ((!AccountPerMonsterDelay && timer >= Delay + (PerMonsterDelay * i) + Duration) ||
                    (AccountPerMonsterDelay && timer >= Delay + (PerMonsterDelay * (monsterCount - 1)) + Duration))
                {
                    material.SetInt("_ShowOutline", 0);
                }
                else
                {
                    // Monsters become active in index order, so playCounter equals i the first
                    // time monster i is reached and each gets its settings once.
                    if (!UseGradient && playCounter <= i)
                    {
                        material.SetInt("_ShowOutline", 1);
                        material.SetFloat("_OutlineThickness", OutlineThickness);
                        material.SetColor("_OutlineColor", OutlineColor);
                        playCounter++;
                    }
                    else if (UseGradient)
                    {
                        var barTimer = (timer - Delay - (PerMonsterDelay * i));
                        // Stretches the earlier monsters' gradients so all end together: 3
                        // monsters, PerMonsterDelay 0.1 and Duration 0.25 give monster 0 a 0.45 s
                        // span and monster 2 a 0.25 s span.
                        var durationTime = AccountPerMonsterDelay ? Duration + (PerMonsterDelay * (monsterCount - 1 - i)) : Duration;
                        var gradientTime = barTimer / durationTime;
                        gradientTime = Mathf.Clamp01(gradientTime);

                        material.SetInt("_ShowOutline", 1);
                        material.SetFloat("_OutlineThickness", OutlineThickness);
                        material.SetColor("_OutlineColor", OutlineGradient.Evaluate(gradientTime));
                    }
                }
            }
        }
    }
}
