/*
 * Decides when one-shot tutorial popups appear, remembers which have been shown, and saves that
 * state through the save file manager. Each inspector entry is found by its tutorial type and
 * limited by the area where it may appear. OnTurnStart runs a fixed priority chain of combat
 * tutorials once per turn. Some steps of that chain set force flags, and TrySelectingAction then
 * rejects any action except the one being taught.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class DynamicTutorialManager : MonoBehaviour, ISaveFile
{
    public static DynamicTutorialManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            Instance = this;
        }
    }
    [System.Serializable]
    public class DynamicTutorial
    {
        [HideInInspector] public string name;
        [Localisation] public List<string> DynamicTutorialText;
        public ETutorial TutorialType;
        public Vector3 PopupOffset;
        /// <summary>
        /// Unity does not serialize this auto-property, so it survives only through SaveData and
        /// LoadDataCore.
        /// </summary>
        public bool Happened { get; set; }
        public EShowDynamicTutorial CanAppear = EShowDynamicTutorial.ExplorationOnly;

        public void SetHappened()
        {
            Happened = true;
        }

        /// <summary>
        /// Unity uses the string field "name" as the list element's label in the inspector. This
        /// builds that label from the dialogue count, the allowed area and the tutorial type.
        /// </summary>
        public void Validate()
        {
            name = $"(Dialogues: {DynamicTutorialText.Count}; Tutorial: {CanAppear.ToString()}) {TutorialType.ToString()}";
        }
    }

    [Localisation] public List<DynamicTutorial> DynamicTutorials;
    public bool DisableTutorialManagerForThisInstance { get; set; }
    public bool TriggeredTutorialThisTurn{ get; set; }
    public const int AetherIntroductionFirstCombatRound = 1;
    public const int StaggerIntroductionFirstCombatRound = 2;
    public const int FirstOutOfTutorialCombatMessageCombat = 0;
    public const int AetherGenerationIntroductionCombat = 1;
    public const int CorruptionIntroductionBubble = 3;
    public const int CorruptionReminderBubble = 4;
    public const int ChampionTutorialTriggerDistance = 230;
    /// <summary>
    /// OnTurnStart sets these when the stagger or capture tutorial opens. OnCombatStart clears
    /// them, and so does TrySelectingAction once a matching target is confirmed.
    /// </summary>
    public bool ForceStaggerAbility { get; set; }
    public bool ForceCaptureAbility { get; set; }

    void OnValidate()
    {
        foreach (DynamicTutorial dynamicTutorial in DynamicTutorials)
        {
            dynamicTutorial.Validate();
        }
    }

    private void Start()
    {
        SubscribeToSaveFileManager();
    }

    private void OnDestroy()
    {
        UnSubscribeFromSaveFileManager();
    }

    private bool CheckWhereToShow(EShowDynamicTutorial whereToShow)
    {
        switch (whereToShow)
        {
            // TutorialOnly entries are blocked outside the tutorial area, and ExplorationOnly
            // entries are blocked inside it. Every other case, including a match whose when-guard
            // fails, returns true.
            case EShowDynamicTutorial.TutorialOnly when ExplorationController.Instance.CurrentArea != EArea.Tutorial:
            case EShowDynamicTutorial.ExplorationOnly when (ExplorationController.Instance.CurrentArea == EArea.Tutorial):
                return false;
            default:
                return true;
        }
    }

    public bool ShowTutorial(ETutorial tutorial, UnityEvent callback = null, bool freezeTime = true, bool openShadeLayer = false)
    {
        if (DynamicTutorials.Count(x => x.TutorialType == tutorial) > 1)
            Debug.LogWarning($"Multiple Tutorials with the same tutorial Type assigned. Please fix this. The first Tutorial in the List is taken");

        // Returns false when no entry has this type, when it already happened, or when the current
        // area does not allow it.
        if (!CheckIfTutorialHappened(tutorial, out DynamicTutorial currentTutorial))
            return false;
        
        // The entry is marked happened without being shown. Later calls for it therefore return
        // false in this session, even if the setting is turned back on.
        if ((GameSettingsController.Instance.DisableDynamicTutorials && ExplorationController.Instance.CurrentArea != EArea.Tutorial) || DisableTutorialManagerForThisInstance)
        {
            currentTutorial.SetHappened();
            return false;
        }
        
        List<string> texts = currentTutorial.DynamicTutorialText;
        // Happened is only set in the popup's completion callback. A true result means the popup
        // was asked to open, not that the player has seen it.
        TutorialPopupController.Instance.Open(texts, tutorial, currentTutorial.PopupOffset, () =>
        {
            currentTutorial.SetHappened();
        }, callback, freezeTime, openShadeLayer);

        return true;
    }

    public void FollowTarget(Vector3 position)
    {
        TutorialPopupController.Instance.FollowTarget(position);
    }

    /// <summary>
    /// Returns true only when the tutorial can be shown: it exists, has not happened and is allowed
    /// in the current area. The out parameter receives the first matching entry, or null when there
    /// is none.
    /// </summary>
    private bool CheckIfTutorialHappened(ETutorial tutorial, out DynamicTutorial currentTutorial)
    {
        currentTutorial = null;
        List<DynamicTutorial> tutorials = DynamicTutorials.Where(x => x.TutorialType == tutorial).ToList();

        if(tutorials.Count < 1)
            return false;
        
        currentTutorial = tutorials[0];
        
        if(currentTutorial.Happened || !CheckWhereToShow(currentTutorial.CanAppear))
            return false;

        return true;
    }
    
    public bool CheckIfTutorialHappened(ETutorial tutorial)
    {
        List<DynamicTutorial> tutorials = DynamicTutorials.Where(x => x.TutorialType == tutorial).ToList();

        if(tutorials.Count < 1)
            return false;
        
        DynamicTutorial currentTutorial = tutorials[0];
        
        if(currentTutorial.Happened || !CheckWhereToShow(currentTutorial.CanAppear))
            return false;

        return true;
    }

    public void SetTutorialUnavailable(ETutorial tutorial)
    {
        List<DynamicTutorial> tutorials = DynamicTutorials.Where(x => x.TutorialType == tutorial).ToList();

        if (tutorials.Count < 1)
            return;

        foreach (DynamicTutorial dynamicTutorial in tutorials)
        {
            dynamicTutorial.SetHappened();
        }
    }

    public void CheckForSpecialNumber(ShowNumberData data, bool onEnemy)
    {
        if (onEnemy)
        {
            // Crits introduce the crit tutorial only outside the tutorial area.
            if (data.IsCritical && ExplorationController.Instance.CurrentArea != EArea.Tutorial)
            {
                ShowTutorial(ETutorial.CritIntroduction);
            }
        }
        else
        {
            // This passes when CurrentZone is 2 or more. For example, zone 1 gives 1 + 1 = 2,
            // which is below 3, so no tutorial appears.
            if (data.NumberType == EDamageNumberType.Corruption && ((ExplorationController.Instance.CurrentZone + 1) >= 3))
            {
                ShowTutorial(ETutorial.CorruptionIntroduction);
            }
        }
    }

    public void OnCombatStart()
    {
        // Clears force flags that an earlier combat may have left set because its target was never
        // confirmed.
        ForceStaggerAbility = false;
        ForceCaptureAbility = false;
    }
    
    public void CheckPostCombat(bool playerMonsterDied)
    {
        // The variant that matches the shrine's state is offered, and the other variant is marked
        // happened. Once either has been shown, the other can no longer appear.
        if (playerMonsterDied && LevelGenerator.Instance.Map != null && LevelGenerator.Instance.Map.MonsterShrine != null)
        {
            if(LevelGenerator.Instance.Map.MonsterShrine.WasUsedUp)
            {
                ShowTutorial(ETutorial.MonsterLossRebirthSuggestionShrineUnavailable);
                SetTutorialUnavailable(ETutorial.MonsterLossRebirthSuggestionShrineAvailable);
            }
            else
            {
                ShowTutorial(ETutorial.MonsterLossRebirthSuggestionShrineAvailable);
                SetTutorialUnavailable(ETutorial.MonsterLossRebirthSuggestionShrineUnavailable);
            }
        }
    }

    public void OnTurnStart()
    {
        // This flag is only ever set to true in this class.
        if (TriggeredTutorialThisTurn)
            return;

        TriggeredTutorialThisTurn = true;

        // The chain runs in priority order. The first tutorial that actually opens ends the pass,
        // and an unavailable one falls through to the next check.
        if (CombatController.Instance.GetBossOrDeity() is Chernobog)
        {
            if (ShowTutorial(ETutorial.ChernobogIntroduction, null, false))
                return;
        }
        
        // This is reached when the introduction was already shown or is not allowed. That lets the
        // true form tutorial appear on a later turn once IsTransformed is true.
        if (CombatController.Instance.GetBossOrDeity() is Chernobog chernobog && chernobog.IsTransformed)
        {
            if (ShowTutorial(ETutorial.ChernobogTrueForm, null, false))
                return;
        }
        
        if (ExplorationController.Instance.TotalCombatsWonThisRun == 0)
        {
            // Applies before any combat has been won this run. Round 1 gets the aether
            // introduction and round 2 gets the stagger introduction. The stagger introduction
            // also forces the next action to hit the enemy's poise weakness.
            if (CombatTimeline.Instance.CurrentRound == AetherIntroductionFirstCombatRound &&
                ShowTutorial(ETutorial.AetherIntroductionFirstCombat, null, false))
            {
                return;
            }

            if (CombatTimeline.Instance.CurrentRound == StaggerIntroductionFirstCombatRound &&
                ShowTutorial(ETutorial.StaggerIntroductionFirstCombat, null, false))
            {
                ForceStaggerAbility = true;
                return;
            }
            
            if(ShowTutorial(ETutorial.CaptureTutorial))
            {
                ForceCaptureAbility = true;
                return;
            }
        }
        
        if (ExplorationController.Instance.TotalCombatsWonThisRun == 1 && ShowTutorial(ETutorial.CaptureTutorialSecondFight))
        {
            return;
        }
        
        if (ExplorationController.Instance.TotalCombatsWonThisRun == 2)
        {
            // The third-fight reminder needs fewer than 3 mementos held and at least one enemy
            // with WasStaggered set.
            if (InventoryManager.Instance.Mementos.Count < 3 && IsAnyEnemyStaggered() && ShowTutorial(ETutorial.CaptureReminderThirdFight))
            {
                return;
            }
        }
        
        if (IsAnyEnemyResettingPoise() && ShowTutorial(ETutorial.PoiseResetTutorial))
            return;
        
        if (ShowTutorial(ETutorial.PlayerEquipmentIntroduction, null, false))
            return;

        if (ExplorationController.Instance.TotalCombatsWonThisRun == 0 && ShowTutorial(ETutorial.FirstOutOfTutorialCombatMessage, null, false))
            return;
        
        if (ExplorationController.Instance.TotalCombatsWonThisRun == 1 && ShowTutorial(ETutorial.AetherGenerationIntroduction))
            return;
        
        if (CombatController.Instance.Enemies.Any(monster => monster.Name == "Ooze") && ShowTutorial(ETutorial.OozeAndInspectTutorial, null, false))
            return;
        
        if (CombatController.Instance.CurrentEncounter.IsBossEncounter)
        {
            ShowTutorial(ETutorial.ChampionIntroductionCombat, null, false);
            return;
        }
    }

    bool IsAnyEnemyStaggered()
    {
        foreach (Monster monster in CombatController.Instance.Enemies)
        {
            if (monster.Turn.WasStaggered)
            {
                return true;
            }
        }

        return false;
    }

    private bool IsAnyEnemyResettingPoise()
    {
        foreach (Monster monster in CombatController.Instance.Enemies)
        {
            if (monster.AI.IsGoingToResetPoise)
            {
                return true;
            }
        }

        return false;
    }

    public bool TrySelectingAction(SkillInstance action, bool confirmingTarget = false)
    {
        // While a force flag is set, any non-matching action is rejected with a popup. The flag
        // only clears when confirmingTarget is true, so merely selecting a valid action keeps the
        // restriction in place.
        if (ForceStaggerAbility)
        {
            // Only the first enemy is checked. The action must target enemies, and that enemy must
            // be weak to the action's elements.
            Monster enemy = CombatController.Instance.Enemies[0];
            if (!action.Action.IsTargetingEnemies || !enemy.SkillManager.IsWeakToElements(action.GetActionElements()))
            {
                PopupController.Instance.Open(Loca.TEXT("Tutorial"), Loca.TEXT("Try selecting an Action that will break the Poise on the enemy monster.\n It needs to have the same elements as the Poise displayed next to the enemy's health bar!"));
                return false;
            }

            if (confirmingTarget)
            {
                Instance.ForceStaggerAbility = false;
            }
        }
        else if (ForceCaptureAbility)
        {
            // The capture action is identified as the action of the first consumable in the
            // player's inventory.
            if (action.Action != PlayerController.Instance.Inventory.Consumables[0].Action)
            {
                PopupController.Instance.Open(Loca.TEXT("Tutorial"), 
                    ColorCodes.ReplaceTextHighlights(Loca.TEXT("Try capturing the enemy monster.\n Select the {Capture Action} at the bottom of the combat menu!")));
                return false;
            }
            
            if (confirmingTarget)
            {
                Instance.ForceCaptureAbility = false;
            }
        }

        return true;
    }

    public bool LoadDataCore(GameData data)
    {
        try
        {
            // Every flag is reset before restoring, so entries with no saved counterpart count as
            // not happened.
            foreach (DynamicTutorial dynamicTutorial in DynamicTutorials)
            {
                dynamicTutorial.Happened = false;
            }

            // Saved flags are matched by list position, not by tutorial type. Reordering or
            // inserting entries shifts which tutorial each flag lands on, and saved flags beyond
            // the list length are ignored.
            for (int i = 0; i < data.TutorialInfos.Count; i++)
            {
                if (DynamicTutorials.Count > i)
                {
                    DynamicTutorials[i].Happened = data.TutorialInfos[i].Happened;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
            Debug.LogError("There was a Problem loading Core Data in the Dynamic Tutorial Manager!");
            return false;
        }

        return true;
    }

    public bool LoadDataRun(GameData data)
    {
        return true;
    }

    /// <summary>
    /// A bubble load only switches the UI to the tutorial scene's default layout and reads no
    /// tutorial state.
    /// </summary>
    public bool LoadDataBubble(GameData data)
    {
        UIController.Instance.ShowDefaultUiForScene(ESceneType.Tutorial);
        return true;
    }

    public void SaveData(GameData data)
    {
        // Writes one flag per entry in list order, which is the same order LoadDataCore reads
        // back.
        data.TutorialInfos.Clear();
        
        foreach (DynamicTutorial dynamicTutorial in DynamicTutorials)
        {
            data.TutorialInfos.Add(new SerializableTutorialInfo()
            {
                Happened = dynamicTutorial.Happened
            });
        }
    }
    
    public void SubscribeToSaveFileManager()
    {
        SaveFileManager.instance.SubscribeToSaveFileObjects(this);
    }

    public void UnSubscribeFromSaveFileManager()
    {
        SaveFileManager.instance.UnSubscribeFromSaveFileObjects(this);
    }
}
