using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The meta upgrades, as the game's MetaUpgrade prefabs are assembled: a Referenceable with its cost, requirements and, for passive
    /// upgrades, the passive effects that apply to every run (PassiveRunBonus). The witch sells run bonuses for aether crystals, the lurker
    /// the search command for lurker teeth, the decorator Pilgrim's Rest decor.
    /// Rebuilt after an EngineHost.Reset (the prefabs are destroyed with everything else).
    /// </summary>
    public static class MetaContent
    {
        public const int SoulCatcherID = 7001;
        public const int ShiftedSightID = 7002;
        public const int ShiftedAffinityID = 7003;
        public const int SearchCommandID = 7004;
        public const int BannerDecorID = 7005;

        private static MetaUpgrade soulCatcher;
        private static MetaUpgrade shiftedSight;
        private static MetaUpgrade shiftedAffinity;
        private static MetaUpgrade searchCommand;
        private static MetaUpgrade bannerDecor;

        /// <summary>Aether crystals: monsters caught with the capture action also give their soul.</summary>
        public static MetaUpgrade SoulCatcher { get { Build(); return soulCatcher; } }
        /// <summary>Aether crystals: shifted monsters appear in runs.</summary>
        public static MetaUpgrade ShiftedSight { get { Build(); return shiftedSight; } }
        /// <summary>Aether crystals, needs Shifted Sight: shifted monsters appear twice as often.</summary>
        public static MetaUpgrade ShiftedAffinity { get { Build(); return shiftedAffinity; } }
        /// <summary>Lurker teeth: the search command (hidden monsters).</summary>
        public static MetaUpgrade SearchCommand { get { Build(); return searchCommand; } }
        /// <summary>Decor for Pilgrim's Rest, unlocked by default (ProgressManager.DefaultUnlockedDecorationInPilgrimsRest).</summary>
        public static MetaUpgrade BannerDecor { get { Build(); return bannerDecor; } }

        public static List<MetaUpgrade> WitchUpgrades => new List<MetaUpgrade> { SoulCatcher, ShiftedSight, ShiftedAffinity };
        public static List<MetaUpgrade> LurkerUpgrades => new List<MetaUpgrade> { SearchCommand };
        public static List<MetaUpgrade> DecorUpgrades => new List<MetaUpgrade> { BannerDecor };

        public static List<MetaUpgrade> All => new List<MetaUpgrade> { SoulCatcher, ShiftedSight, ShiftedAffinity, SearchCommand, BannerDecor };

        /// <summary>The pages of the witch's meta upgrade shop (MetaUpgradeDialogueEventManager.AvailableUpgrades, currency Aether).</summary>
        public static List<MetaUpgradeDialogueEventManager.MetaUpgradePageData> WitchPages => new List<MetaUpgradeDialogueEventManager.MetaUpgradePageData>
        {
            new MetaUpgradeDialogueEventManager.MetaUpgradePageData { UseCustomHeader = true, CustomHeader = "Witch's Wisdom", AvailableUpgrades = WitchUpgrades },
        };

        /// <summary>The pages of the lurker's shop (currency LurkerTeeth).</summary>
        public static List<MetaUpgradeDialogueEventManager.MetaUpgradePageData> LurkerPages => new List<MetaUpgradeDialogueEventManager.MetaUpgradePageData>
        {
            new MetaUpgradeDialogueEventManager.MetaUpgradePageData { UseCustomHeader = false, CustomHeader = "", AvailableUpgrades = LurkerUpgrades },
        };

        /// <summary>ProgressManager.MetaUpgrades: the upgrades per NPC.</summary>
        public static List<ProgressManager.MetaData> MetaDataPerNpc => new List<ProgressManager.MetaData>
        {
            new ProgressManager.MetaData { name = "Witch", Npc = EMetaUpgradeNPC.Witch, MetaUpgrades = WitchUpgrades },
            new ProgressManager.MetaData { name = "Lurker", Npc = EMetaUpgradeNPC.Lurker, MetaUpgrades = LurkerUpgrades },
            new ProgressManager.MetaData { name = "Decorator", Npc = EMetaUpgradeNPC.Decorator, MetaUpgrades = DecorUpgrades },
        };

        private static void Build()
        {
            if (soulCatcher != null)
                return;

            using (EngineHost.BuildingPrefabs())
            {
                soulCatcher = Create(SoulCatcherID, "Soul Catcher", "Capturing a monster also grants its soul.", 50, ECollectibleLoot.Aether, EMetaUpgradeType.Passive);
                AddRunBonus(soulCatcher, PassiveRunBonus.EBonusType.SoulCatcher);

                shiftedSight = Create(ShiftedSightID, "Shifted Sight", "Shifted monsters can appear during runs.", 100, ECollectibleLoot.Aether, EMetaUpgradeType.Passive);
                AddRunBonus(shiftedSight, PassiveRunBonus.EBonusType.EnablesShiftedMonsters);

                shiftedAffinity = Create(ShiftedAffinityID, "Shifted Affinity", "Shifted monsters appear twice as often.", 150, ECollectibleLoot.Aether, EMetaUpgradeType.Passive);
                AddRunBonus(shiftedAffinity, PassiveRunBonus.EBonusType.IncreaseShiftedMonsterChances);
                shiftedAffinity.PrerequirementUpgrades.Add(shiftedSight.gameObject);

                searchCommand = Create(SearchCommandID, "Search Command", "Your monsters find hidden monsters.", 3, ECollectibleLoot.LurkerTeeth, EMetaUpgradeType.UnlockExplorationAbility);
                searchCommand.UnlockedExplorationAbility = EExplorationAbility.SearchCommand;

                bannerDecor = Create(BannerDecorID, "Pilgrim's Banner", "A banner for Pilgrim's Rest.", 0, ECollectibleLoot.Aether, EMetaUpgradeType.Decor);
            }
        }

        private static MetaUpgrade Create(int id, string name, string description, int cost, ECollectibleLoot currency, EMetaUpgradeType type)
        {
            GameObject prefab = new GameObject("MetaUpgrade_" + name.Replace(" ", "").Replace("'", ""));
            MetaUpgrade upgrade = prefab.AddComponent<MetaUpgrade>();
            upgrade.ID = id;
            upgrade.Name = name;
            upgrade.Description = description;
            upgrade.Sidenote = "";
            upgrade.Cost = cost;
            upgrade.CostCurrency = currency;
            upgrade.UpgradeType = type;
            upgrade.PrerequirementUpgrades = new List<GameObject>();
            return upgrade;
        }

        private static void AddRunBonus(MetaUpgrade upgrade, PassiveRunBonus.EBonusType bonusType)
        {
            PassiveRunBonus bonus = upgrade.gameObject.AddComponent<PassiveRunBonus>();
            bonus.BonusType = bonusType;
            bonus.Conditions = new List<SkillCondition>();
        }
    }
}
