/*
 * Tracks whether a monster's poise is broken (staggered) during combat, in a way that combat
 * previews cannot disturb. WasStaggered keeps a real value and a preview copy, and ClearPreview
 * copies the real value back over the preview copy. RemovePoise applies a hit to each matching
 * StaggerDefine. When all of them reach zero, it marks the stagger, clears retaliation, shows
 * effects outside preview and notifies the AI, the opposing monsters and the attacker. Awake
 * caches the Monster, so later calls assume it is present.
 */
using System.Collections.Generic;
using UnityEngine;
public class MonsterTurnManager : MonoBehaviour
{
    private bool wasStaggered;
    /// <summary>
    /// Reads return the preview copy while a preview runs. Writes always set the preview copy but
    /// set the real value only outside preview, so a simulated stagger is discarded by
    /// ClearPreview.
    /// </summary>
    public bool WasStaggered
    {
        get
        {
            return CombatStateManager.Instance.IsPreview ? previewWasStaggered : wasStaggered;
        }
        set
        {
            previewWasStaggered = value;
            if (!CombatStateManager.Instance.IsPreview)
            {
                wasStaggered = value;
            }
        }
    }

    private bool previewWasStaggered;
    public Monster Monster { get; set; }
    
    public bool SpentTurnStaggered { get; set; }
    public bool FinishedTurn { get; set; }
    public bool SkipNextTurn { get; set; }
    
    private void Awake()
    {
        Monster = GetComponent<Monster>();
    }

    public void StartCombat()
    {
        Cleanup();
    }

    /// <summary>
    /// Clears WasStaggered and FinishedTurn but leaves SkipNextTurn and SpentTurnStaggered as they
    /// are.
    /// </summary>
    public void Cleanup()
    {
        WasStaggered = false; //Also reset stagger in next combat
        FinishedTurn = false;
    }

    /// <summary>
    /// Returns the element whose CurrentPoise is strictly highest, and on a tie the first one
    /// listed wins. If no define has poise above 0, it returns Neutral.
    /// </summary>
    public EElement GetHighestPoiseElement(bool randomize = true)
    {
        EElement result = EElement.Neutral;
        float highestPoise = 0;
        foreach (StaggerDefine stagger in Monster.SkillManager.Stagger)
        {
            float poise = stagger.CurrentPoise;
            if (poise > highestPoise)
            {
                result = stagger.Element;
                highestPoise = poise;
            }
        }

        return result;
    }

    /// <summary>
    /// We want to do calculations before removing, since those calculations rely on the stagger not having been removed
    /// </summary>
    /// <param name="attacker"></param>
    /// <param name="action"></param>
    /// <param name="isCritical"></param>
    /// <param name="additionalStagger"></param>
    /// <param name="elements"></param>
    /// <param name="triggeringDamage"></param>
    /// <returns></returns>
    public bool RemovePoise(Monster attacker, BaseAction action, bool isCritical, int additionalStagger, List<EElement> elements, CombinedStat triggeringDamage = null)
    {
        // Monsters owned by the player and monsters already staggered take no poise damage, and
        // the method returns false for them.
        if (!WasStaggered && !Monster.BelongsToPlayer)
        {
            foreach (StaggerDefine stagger in Monster.SkillManager.Stagger)
            {
                // A define is hit when its element is in the hit, when the hit is Wild, or when
                // the define itself is Any. The amount is the critical bonus plus skill and extra
                // stagger; for example, a critical with 1 skill stagger and 2 extra gives 1+1+2=4.
                if (elements.Contains(stagger.Element) || elements.Contains(EElement.Wild) || stagger.Element == EElement.Any)
                {
                    stagger.TakeHit((isCritical ? 1 : 0) + Monster.SkillManager.GetAdditionalStagger(attacker, action, elements, triggeringDamage) + additionalStagger, true);
                    Monster.UpdateHealthBar();
                }
            }

            // This check runs only after every matching define has been hit, because a stagger
            // needs all poise at zero at once.
            if (CheckStagger())
            {
                WasStaggered = true;
                CombatTimeline.Instance.RemoveRetaliateTrigger(Monster);
                Monster.State.CleanupSidekickRetaliate();
                
                if (!CombatStateManager.Instance.IsPreview)
                {
                    // && binds tighter than ||, so the next turn is skipped when the monster
                    // already finished its turn, or when it has no picked actions left while in an
                    // action cycle.
                    if (FinishedTurn || Monster.AI.PickedActionList.Count == 0 && Monster.State.IsInActionCycle)
                    {
                        SkipNextTurn = true;
                    }
                    
                    CosmeticVfxController.Instance.PlayEffect(Monster, CosmeticVfxController.Type.PoiseBreak);
                    VFX.Play(Prefabs.Instance.VFXStagger, Monster.GetCenterPosition());
                    ColorTweenData data = new ColorTweenData()
                    {
                        startColor = Color.white,
                        endColor = new Color(1, 0.5f, 0.5f),
                        duration = 1f,
                        type = ColorTweenType.PulseEndless,
                    };

                    // Pulses the sprite from white to light red with no end, as a visible stagger
                    // marker.
                    ColorTween.StartTween(Monster.gameObject, data, false, false, false, false, false);
                }

                if (!Monster.BelongsToPlayer)
                {
                    Monster.AI.OnStagger();
                    if (!CombatStateManager.Instance.IsPreview)
                    {
                        Monster.EnemyMonsterHUD.Show();
                    }
                }

                foreach (Monster enemy in CombatController.Instance.GetOppositeMonsters(Monster))
                {
                    enemy.SkillManager.OnStaggerEnemy(Monster, elements);
                }

                // With an attacker, the attacker's cancel hook runs and one prevented action is
                // counted for its worthiness, which is ignored during preview. Without an
                // attacker, the monster's own OnGetCancelled runs with null.
                if (attacker != null)
                {
                    attacker.SkillManager.OnCancelEnemy(Monster, action);
                    attacker.Worthiness.ActionsPrevented += 1;
                }
                else
                {
                    Monster.SkillManager.OnGetCancelled(null);
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns true only when every define has poise 0 or less, so an empty Stagger list counts as
    /// staggered.
    /// </summary>
    private bool CheckStagger()
    {
        foreach (var stagger in Monster.SkillManager.Stagger)
        {
            if (stagger.CurrentPoise > 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Discards the preview result by restoring the real stagger flag.
    /// </summary>
    public void ClearPreview()
    {
        previewWasStaggered = wasStaggered;
    }
}
