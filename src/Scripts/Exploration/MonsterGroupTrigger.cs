/*
 * Interaction trigger attached to a monster group. Interacting with it engages the player through
 * the group. Its saved flags let a loaded game either finish the group as defeated or restart the
 * interrupted combat once the scene finishes loading.
 */
using UnityEngine;

public class MonsterGroupTrigger : Interactable
{
    public OverworldMonster Monster;
    public bool StartedCombat;
    public bool GotStaggered;
    public bool PlayerHadHeightAdvantage;

    public MonsterGroup Group { get; set; }

    public override bool CanBeInteracted()
    {
        // Usable only while exploring or interrupted, and only when the trigger's level (z above 0
        // counts as height) matches the player's, unless cross-height interaction is allowed.
        return GameStateManager.Instance.IsExploringOrInterrupted && (transform.position.z > 0 == PlayerMovementController.Instance.IsOnHeight || CanBeInteractedWithThroughHeights);
    }

    protected override void StartInteraction()
    {
        if (!CanBeInteracted())
        {
            return;
        }

        base.StartInteraction();

        // Delegates to the group, which applies its own guards.
        Group.MonstersEngagePlayer(Monster);
    }

    public void StartCombat()
    {
        UIController.Instance.BigTextBanner.Cancel();
        PlayerController.Instance.HasHeightAdvantage = PlayerHadHeightAdvantage;

        CombatController.Instance.WasAetherBlitzed = GotStaggered;
        CombatController.Instance.PlayerHadHeightAdvantage = PlayerHadHeightAdvantage;
        // The tracked monster is passed as the blitzed monster only when GotStaggered is set. Both
        // trailing arguments are true here.
        ExplorationController.Instance.StartCombat(Group, GotStaggered, GotStaggered ? Monster : null, true, true);
    }

    public override void LoadInteraction(SerializableInteractable loadedData)
    {
        SerializableMonsterGroupInteractable data = (SerializableMonsterGroupInteractable)loadedData;

        WasUsedUp = data.WasUsedUp;

        StartedCombat = data.StartedCombat;
        GotStaggered = data.GotStaggered;
        PlayerHadHeightAdvantage = data.PlayerHadHeightAdvantage;

        // Used-up triggers finish the group without the chest animation. Otherwise a started
        // combat resumes through StartCombat once the scene loader completes.
        if (WasUsedUp)
            Group.FinishCombat(true);
        else if (StartedCombat)
            SceneLoader.Instance.OnCoroutineComplete += StartCombat;
    }

    public override void SaveInteraction(GameData data)
    {
        SerializableMonsterGroupInteractable save = new SerializableMonsterGroupInteractable()
        {
            WasUsedUp = WasUsedUp,
            StartedCombat = StartedCombat,
            GotStaggered = GotStaggered,
            PlayerHadHeightAdvantage = PlayerHadHeightAdvantage,
        };
        data.Interactables.MonsterGroupInteractables.Add(save);
    }
}
