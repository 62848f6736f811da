/*
 * Handles the two outcomes of the soul lantern event. Taking the soul adds one monster soul to the
 * inventory. Releasing it spends a soul and gives a perk to the monster picked earlier in the
 * dialogue. Both outcomes swap the lamp post sprite and lantern clip through SetVisuals, then call
 * EndEvent.
 */
using UnityEngine;

public class SoulLanternDialogueEventManager : SmallEventDialogueEventManager
{
    [Header("Ref - Self")]
    public SpriteRenderer LampPostSpriteRenderer;
    public SpriteAnim LanternAnimator;

    [Header("Ref - Assets")]
    [SerializeField] private Sprite lampPostActive;
    [SerializeField] private Sprite lampPostInactive;
    [SerializeField] private AnimationClip lanternActive;
    [SerializeField] private AnimationClip lanternInactive;

    [Header("Settings")]
    [SerializeField] private int maxHealthIncrease;
    [SerializeField] private Perk newPerk;

    public void GainSoul()
    {
        InventoryManager.Instance.AddMonsterSoul(1);

        SetVisuals(false);

        EndEvent();
    }

    public void ReleaseSoul()
    {
        InventoryManager.Instance.UseMonsterSoul();

        // The monster comes from the first previous selection, so the dialogue must have the
        // player pick a monster before this runs.
        Monster currentMonster = (Monster) CurrentInteraction.PreviousSelection[0];
        currentMonster.Stats.AddPerk(newPerk, maxHealthIncrease);

        SetVisuals(true);

        EndEvent();
    }

    public void SetVisuals(bool active, bool referenceInstance = true)
    {
        // When referenceInstance is true, the assets come from the current interaction cast to
        // this type, and the visuals are applied there. Pass false to use this component's own
        // fields.
        SoulLanternDialogueEventManager soulLanternInteraction = referenceInstance ? (SoulLanternDialogueEventManager)CurrentInteraction : this;
        soulLanternInteraction.LampPostSpriteRenderer.sprite = active ? soulLanternInteraction.lampPostActive : soulLanternInteraction.lampPostInactive;
        soulLanternInteraction.LanternAnimator.Play(active ? soulLanternInteraction.lanternActive : soulLanternInteraction.lanternInactive, 1f);
    }
}
