using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>The objects of the ControllerScene and the scenes for systems (saves, meta progression, items, dialogue: issues 6 and 7).</summary>
    public static class MetaSetup
    {
        /// <summary>Creates this part's objects of the ControllerScene.</summary>
        public static void CreateControllers(GameController gameController)
        {
            // Meta progression (DontDestroyOnLoad in its Awake): the upgrades per NPC and the decor every save starts with
            ProgressManager progress = GameScenes.Add<ProgressManager>(new GameObject("ProgressManager"));
            progress.MetaUpgrades = MetaContent.MetaDataPerNpc;
            progress.StarterSoulbondedMonster = MetaContent.StarterSoulbonds;
            progress.DefaultUnlockedDecorationInPilgrimsRest = MetaContent.DecorUpgrades;

            GameScenes.Add<StatisticsManager>(new GameObject("StatisticsManager"));

            // The monster roster (DontDestroyOnLoad): built from GameController.CompleteMonsterList when a run starts
            GameScenes.Add<MonsterManager>(new GameObject("MonsterManager"));

            // Which dialogues were played (saved with the core data); asked for by helper "dialogue"
            GameScenes.Add<DialogueManager>(new GameObject("DialogueManager"));

            // Analytics: Unity Services stand-in; nothing is sent (tracking is opt-in through the game settings)
            GameScenes.Add<DataTracker>(new GameObject("DataTracker"));

            // Items
            ItemManager items = gameController.GetComponent<ItemManager>();
            items.BlankMementoItem = ItemContent.BlankMementoItem;
            items.MonsterSoulItem = ItemContent.MonsterSoulItem;
            items.ExpItem = ItemContent.ExpItem;
            items.Equipments = ItemContent.Equipments;
            items.CaptureAction = ItemContent.CaptureAction;
            items.Mementos = ItemContent.Mementos;
            items.Consumables = ItemContent.Consumables;
            items.ConsumablesPerArea = new List<ItemManager.AreaConsumables>();
            items.CommonAffixes = ItemContent.CommonAffixes;
            items.RareAffixes = ItemContent.RareAffixes;
            items.CurseAffixes = ItemContent.CurseAffixes;

            // Everything a save refers to by ID (combat adds its monsters, actions, traits and buffs in CombatSetup)
            List<GameObject> referenceables = gameController.WorldData.Referenceables;
            referenceables.AddRange(ItemContent.Referenceables);
            foreach (MetaUpgrade upgrade in MetaContent.All)
                referenceables.Add(upgrade.gameObject);

            // Localisation table and the languages it has
            gameController.LocalisationData.LocaEntries = LocaContent.CreateEntries();
            Serialized.Set(gameController.LocalisationData, "availableLanguages", LocaContent.AvailableLanguages);

            // Options: combat speed 1x, the time locks of tutorials and dialogue options as in the scene
            OptionsManager options = gameController.GetComponent<OptionsManager>();
            options.TutorialTimeLock = 0.65f;
            options.DialogueOptionTimeLock = 1.0f;
            options.MonsterAetherMultiplier = 1;
        }
    }
}
