/*
 * Reports gameplay events to Unity Analytics. The Awake check keeps a single instance, and Start
 * waits for Unity Services to initialize, then starts or stops data collection from the player's
 * tracking setting. Each public On method first asks CanTrack, which needs tracking allowed in the
 * settings and initialization finished. It then builds one or more CustomEvents carrying shared
 * fields such as runCount and Difficulty, and records them. OnRunFinished fans out to
 * OnMonsterCompletedRun for each active monster, which adds equipment and per-skill events.
 * ShouldTrackSkill keeps starting, signature, default-attack and temporary skills out of skill
 * events.
 */
using System.Collections.Generic;
using Unity.Services.Analytics;
using UnityEngine;
using Unity.Services.Core;

public class DataTracker : MonoBehaviour
{
    /// <summary>
    /// Stays false until UnityServices.InitializeAsync completes in Start, so earlier calls to
    /// CanTrack and SetDataCollectionEnabled have no effect.
    /// </summary>
    private bool isInitialized = false;
    public static DataTracker Instance { get; private set; }

	void Awake()
	{
        // A second DataTracker destroys its whole GameObject, so the first instance keeps the
        // reference.
        if (Instance != null && Instance != this)
		{
            Destroy(this.gameObject);
            return;
        }
        Instance = this;
    }

    /// <summary>
    /// The awaited initialization lets Start return before it finishes. If InitializeAsync throws,
    /// isInitialized stays false and every On method returns without recording.
    /// </summary>
    async void Start()
    {
        await UnityServices.InitializeAsync();
        isInitialized = true;

        // Turn and automaticly setup on Tracking preferences
        SetDataCollectionEnabled(GameController.Instance.GameSettingsController.AllowDataTracking);
    }

    public void SetDataCollectionEnabled(bool isEnabled)
    {
        // Calls made before initialization are dropped rather than queued, so the setting applied
        // at the end of Start is what takes effect at launch.
        if (!isInitialized)
        {
            return;
        }

        if (isEnabled)
        {
            AnalyticsService.Instance.StartDataCollection();
        }
        else 
        {
            AnalyticsService.Instance.StopDataCollection();
        }
    }

    /// <summary>
    /// Called at the top of every On method, including once per monster inside OnRunFinished.
    /// </summary>
    public bool CanTrack()
    {
        // If the game controller or game settings are null then we should not be tracking anyway
        if (GameController.Instance == null || GameController.Instance.GameSettingsController == null)
		{
            return false;
		}

        // Check that the player is alowing tracking and that Unity is initalized
        if (GameController.Instance.GameSettingsController.AllowDataTracking == false)
        {
            return false;
        }

        return isInitialized;
    }

    /// <summary>
    /// Emits one skillPicked event for each offered skill that passes ShouldTrackSkill, marking the
    /// one equal to pickedSkill. A separate entry follows for the max-health option if it was
    /// offered.
    /// </summary>
    public void OnSkillPicked(Monster monster, SkillInstance pickedSkill, List<SkillInstance> rolledSkills, bool wasRerolled, bool maxHealthOffered)
    {
        if (CanTrack() == false)
		{
            return;
        }

        foreach (SkillInstance skill in rolledSkills)
        {
            if (ShouldTrackSkill(monster, skill) == false)
            {
                continue;
            }

            CustomEvent skillPickedEvent = new CustomEvent("skillPicked")
            {
                { "skillName", skill.Skill.Name },
                { "skillID", skill.Skill.ID },
                { "skillType", skill.Skill is BaseAction ? "Action" : "Trait" },
                { "wasPicked", skill == pickedSkill },
                { "wasRerolled", wasRerolled },
                { "isDevelopment", IsDevelopment() },
                { "isMaverick", skill.Skill.MaverickSkill },
                { "monsterTypes", GetTypesString(skill.Skill.Types) },
                { "runCount", ProgressManager.Instance.RunCount },
                { "Difficulty", (int)ExplorationController.Instance.Difficulty }
            };

            AnalyticsService.Instance.RecordEvent(skillPickedEvent);
        }

        // Max health is recorded with id -1 and counts as picked only when no skill was picked and
        // the offer wasn't rerolled. For example, a null pickedSkill with wasRerolled false gives
        // true; with wasRerolled true it gives false.
        if (maxHealthOffered)
        {
            CustomEvent skillPickedEvent = new CustomEvent("skillPicked")
            {
                { "skillName", "Max Health" },
                { "skillID", -1 },
                { "skillType", "Max Health" },
                { "wasPicked", pickedSkill == null && wasRerolled == false },
                { "wasRerolled", wasRerolled },
                { "isDevelopment", IsDevelopment() },
                { "isMaverick", false },
                { "monsterTypes", "" },
                { "runCount", ProgressManager.Instance.RunCount },
                { "Difficulty", (int)ExplorationController.Instance.Difficulty }
            };

            AnalyticsService.Instance.RecordEvent(skillPickedEvent);
        }
    }

    public void OnMonsterPicked(Monster monster, bool wasPicked)
    {
        if (CanTrack() == false)
        {
            return;
        }

        // The types are listed for the Auto shift, while monsterShift records the monster's
        // current shift as its enum name.
        CustomEvent monsterPickedEvent = new CustomEvent("monsterPicked")
        {
            { "monsterName", monster.Name },
            { "monsterShift", monster.Shift.ToString()},
            { "monsterID", monster.ID },
            { "wasPicked", wasPicked },
            { "isDevelopment", IsDevelopment() },
            { "monsterTypes", GetTypesString(monster.SkillManager.GetMonsterTypes(EMonsterShift.Auto)) },
            { "runCount", ProgressManager.Instance.RunCount },
            { "Difficulty", (int)ExplorationController.Instance.Difficulty }
        };

        AnalyticsService.Instance.RecordEvent(monsterPickedEvent);
    }

    public void OnStarterMonsterPicked(Monster monster, bool wasPicked)
    {
        if (CanTrack() == false)
        {
            return;
        }

        // Uses the same fields as monsterPicked except monsterShift, under its own event name.
        CustomEvent starterMonsterPickedEvent = new CustomEvent("starterMonsterPicked")
        {
            { "monsterName", monster.Name },
            { "monsterID", monster.ID },
            { "wasPicked", wasPicked },
            { "isDevelopment", IsDevelopment() },
            { "monsterTypes", GetTypesString(monster.SkillManager.GetMonsterTypes(EMonsterShift.Auto)) },
            { "runCount", ProgressManager.Instance.RunCount },
            { "Difficulty", (int)ExplorationController.Instance.Difficulty }
        };

        AnalyticsService.Instance.RecordEvent(starterMonsterPickedEvent);
    }

    public void OnRunFinished(bool runWon, bool runForfeited = false)
    {
        if (CanTrack() == false)
        {
            return;
        }

        // firstWinOnDifficulty is true when the run is won at a difficulty at or above
        // UnlockedDifficulty. With UnlockedDifficulty 2, a win at 2 or 3 gives true, a win at 1
        // gives false, and any loss gives false.
        CustomEvent runFinishedEvent = new CustomEvent("runFinished")
        {
            { "runWon", runWon },
            { "isDevelopment", IsDevelopment() },
            { "runCount", ProgressManager.Instance.RunCount },
            { "reachedArea", GameStateManager.Instance.BiomeTier },
            { "reachedBubble", ExplorationController.Instance.CurrentZone },
            { "aetherCrystalsGained", ProgressManager.Instance.AetherCrystalsGainedInRun },
            { "Difficulty", (int)ExplorationController.Instance.Difficulty },
            { "firstWinOnDifficulty", runWon && (int)ExplorationController.Instance.Difficulty >= ProgressManager.Instance.UnlockedDifficulty },
            { "runForfeited", runForfeited }
        };

        AnalyticsService.Instance.RecordEvent(runFinishedEvent);

        // After the run event, each active monster is reported through OnMonsterCompletedRun,
        // which repeats the CanTrack check on every call.
        List<Monster> activeMonsters = MonsterManager.Instance.Active;
        for (int i = 0; i < activeMonsters.Count; i++)
        {
            OnMonsterCompletedRun(activeMonsters[i], runWon);
        }
    }

    /// <summary>
    /// Records one event for the monster, one for its equipment when present, and one per tracked
    /// skill with how often that skill was used.
    /// </summary>
    public void OnMonsterCompletedRun(Monster monster, bool runWon)
    {
        if (CanTrack() == false)
        {
            return;
        }

        CustomEvent runFinishedEvent = new CustomEvent("runFinishedMonster")
        {
            { "monsterName", monster.Name },
            { "monsterShift", monster.Shift.ToString()},
            { "monsterID", monster.ID },
            { "runWon", runWon },
            { "isDevelopment", IsDevelopment() },
            { "monsterLevel", monster.Level },
            { "monsterTypes", GetTypesString(monster.SkillManager.GetMonsterTypes(EMonsterShift.Auto)) },
            { "runCount", ProgressManager.Instance.RunCount },
            { "Difficulty", (int)ExplorationController.Instance.Difficulty }
        };

        AnalyticsService.Instance.RecordEvent(runFinishedEvent);

        // The equipment event is skipped when nothing is equipped. Name, id and rarity come from
        // the item's Equipment definition.
        if (monster.Equipment.Equipment != null)
        {
            CustomEvent equipmentEvent = new CustomEvent("runFinishedEquipment")
            {
                { "equipmentName", monster.Equipment.Equipment.Equipment.Name },
                { "equipmentID", monster.Equipment.Equipment.Equipment.ID },
                { "equipmentRarity", monster.Equipment.Equipment.Equipment.EquipmentRarity.ToString() },
                { "runWon", runWon },
                { "isDevelopment", IsDevelopment() },
                { "monsterLevel", monster.Level },
                { "runCount", ProgressManager.Instance.RunCount },
                { "Difficulty", (int)ExplorationController.Instance.Difficulty }
            };

            AnalyticsService.Instance.RecordEvent(equipmentEvent);
        }


        // Iterates all current skills, filtered by ShouldTrackSkill in the same way as
        // OnSkillPicked.
        List<SkillInstance> monsterSkills = monster.SkillManager.Skills;
        for (int i = 0; i < monsterSkills.Count; i++)
        {
            SkillInstance skill = monsterSkills[i];

            if (ShouldTrackSkill(monster, skill) == false)
            {
                continue;
            }

            CustomEvent skillPickedEvent = new CustomEvent("runFinishedSkill")
            {
                { "skillName", skill.Skill.Name },
                { "skillID", skill.Skill.ID },
                { "skillType", skill.Skill is BaseAction ? "Action" : "Trait" },
                { "skillUsedCount", skill.SkillUsedCount },
                { "runWon", runWon },
                { "isDevelopment", IsDevelopment() },
                { "isMaverick", skill.Skill.MaverickSkill },
                { "monsterTypes", GetTypesString(skill.Skill.Types) },
                { "runCount", ProgressManager.Instance.RunCount },
                { "Difficulty", (int)ExplorationController.Instance.Difficulty },
                { "monsterName", monster.Name },
                { "monsterShift", monster.Shift.ToString() },
            };

            AnalyticsService.Instance.RecordEvent(skillPickedEvent);
        }
    }


    /// <summary>
    /// A skill counts only if it is not a starting action for the monster's current shift and not
    /// the signature trait for the Auto shift. It must also not be the shared default attack prefab
    /// and must not be temporary. Comparisons are made by prefab GameObject.
    /// </summary>
    bool ShouldTrackSkill(Monster monster, SkillInstance skill)
	{
        return monster.SkillManager.GetStartingActions(monster.Shift).Contains(skill.Skill.gameObject) == false 
            && monster.SkillManager.GetSignatureTrait(EMonsterShift.Auto) != skill.Skill.gameObject
            && skill.Skill.gameObject != Prefabs.Instance.DefaultAttack
            && skill.IsTemporary == false;
    }

    /// <summary>
    /// Sends one event per enemy monster; all of them share encounterWon and use the combat
    /// timeline's current round as turnCount.
    /// </summary>
    public void OnEncounterCompleted(bool encounterWon, List<Monster> enemies)
    {
        if (CanTrack() == false)
        {
            return;
        }

        for (int i = 0; i < enemies.Count; i++)
        {
            Monster enemyMonster = enemies[i];
            CustomEvent encounterEvent = new CustomEvent("encounterCompletedMonster")
            {
                { "monsterName", enemyMonster.Name },
                { "monsterShift", enemyMonster.Shift.ToString() },
                { "monsterID", enemyMonster.ID },
                { "encounterWon", encounterWon },
                { "isDevelopment", IsDevelopment() },
                { "monsterLevel", enemyMonster.Level },
                { "monsterTypes", GetTypesString(enemyMonster.SkillManager.GetMonsterTypes(EMonsterShift.Auto)) },
                { "runCount", ProgressManager.Instance.RunCount },
                { "Difficulty", (int)ExplorationController.Instance.Difficulty },
                { "turnCount", CombatTimeline.Instance.CurrentRound }
            };

            AnalyticsService.Instance.RecordEvent(encounterEvent);
        }
    }

    /// <summary>
    /// Item type, name and price come straight from the caller; the area tier is read from
    /// GameStateManager at the moment of purchase.
    /// </summary>
    public void OnMerchantItemBought(string itemType, string itemName, int price)
    {
        if (CanTrack() == false)
        {
            return;
        }

        CustomEvent eventBuy = new CustomEvent("merchantItemPurchased")
        {
            { "shopItemType", itemType },
            { "shopItemName", itemName },
            { "shopItemPrice", price },
            { "reachedArea", GameStateManager.Instance.BiomeTier },
            { "isDevelopment", IsDevelopment() },
            { "runCount", ProgressManager.Instance.RunCount },
            { "Difficulty", (int)ExplorationController.Instance.Difficulty }
        };
        
        AnalyticsService.Instance.RecordEvent(eventBuy);
    }

    public void OnSocialMediaClicked(ESocialMediaLink link)
    {
        if (CanTrack() == false)
        {
            return;
        }

        // The link is sent as its integer enum value, so reordering ESocialMediaLink would change
        // the recorded numbers.
        CustomEvent eventBuy = new CustomEvent("socialMediaClicked")
        {
            { "socialMediaLink", (int)link },
            { "isDevelopment", IsDevelopment() }
        };

        AnalyticsService.Instance.RecordEvent(eventBuy);
    }

    public void OnBranchSelected(string branchName, bool wasSelected)
    {
        if (CanTrack() == false)
        {
            return;
        }

        // wasSelected is recorded under the key wasPicked, matching the other pick events.
        CustomEvent branchSelectedEvent = new CustomEvent("branchSelected")
        {
            { "branchName", branchName },
            { "wasPicked", wasSelected },
            { "runCount", ProgressManager.Instance.RunCount },
            { "Difficulty", (int)ExplorationController.Instance.Difficulty },
            { "isDevelopment", IsDevelopment() }
        };

        AnalyticsService.Instance.RecordEvent(branchSelectedEvent);
    }

    public void OnTutorialFinished()
    {
        if (CanTrack() == false)
        {
            return;
        }

        // Both counts are read at the moment of the call: mementos held and active monsters.
        CustomEvent eventBuy = new CustomEvent("tutorialFinished")
        {
            { "mementoCount", InventoryManager.Instance.Mementos.Count },
            { "monsterCount", MonsterManager.Instance.Active.Count },
            { "isDevelopment", IsDevelopment() }
        };

        AnalyticsService.Instance.RecordEvent(eventBuy);
    }

    /// <summary>
    /// Joins each type's MonsterType.Type name with '/', adding the separator only after the first
    /// entry. Two types give "A/B", one gives "A", and an empty list gives an empty string. Each
    /// GameObject must carry a MonsterType component.
    /// </summary>
    private string GetTypesString(List<GameObject> monsterTypes)
    {
        string str = string.Empty;
        foreach (GameObject monsterType in monsterTypes)
        {
            if (str != string.Empty)
            {
                str += "/";
            }
            str = str + monsterType.GetComponent<MonsterType>().Type.ToString();
        }
        return str;
    }

    private void Flush()
    {
    }

    /// <summary>
    /// Always returns false, so every event's isDevelopment field is false.
    /// </summary>
    private bool IsDevelopment()
    {
        return false;
    }
}
