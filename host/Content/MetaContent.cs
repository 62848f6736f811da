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

        /// <summary>Soulbond upgrades: 7100 + the index of the monster in CombatContent.AllMonsters.</summary>
        public const int FirstSoulbondID = 7100;

        private static List<MetaUpgrade> soulbonds;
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

        /// <summary>
        /// One "Soulbond with" upgrade (UnlockMonster) per monster of CombatContent.AllMonsters: runs can start with an unlocked monster.
        /// The player monsters' ones are the starters (ProgressManager.StarterSoulbondedMonster, one is chosen at the first visit); all are
        /// sold at the witch, each once its monster's memento is owned.
        /// </summary>
        public static List<MetaUpgrade> Soulbonds { get { Build(); return new List<MetaUpgrade>(soulbonds); } }

        /// <summary>ProgressManager.StarterSoulbondedMonster: the soulbonds of CombatContent.PlayerMonsters.</summary>
        public static List<MetaUpgrade> StarterSoulbonds { get { Build(); return soulbonds.FindAll(x => CombatContent.PlayerMonsters.Contains(x.UnlockedMonster)); } }

        public static List<MetaUpgrade> WitchUpgrades
        {
            get
            {
                List<MetaUpgrade> upgrades = new List<MetaUpgrade> { SoulCatcher, ShiftedSight, ShiftedAffinity };
                upgrades.AddRange(soulbonds);
                return upgrades;
            }
        }
        public static List<MetaUpgrade> LurkerUpgrades => new List<MetaUpgrade> { SearchCommand };
        public static List<MetaUpgrade> DecorUpgrades => new List<MetaUpgrade> { BannerDecor };

        public static List<MetaUpgrade> All
        {
            get
            {
                List<MetaUpgrade> all = new List<MetaUpgrade> { SoulCatcher, ShiftedSight, ShiftedAffinity, SearchCommand, BannerDecor };
                all.AddRange(soulbonds);
                return all;
            }
        }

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

            List<GameObject> monsters = CombatContent.AllMonsters;
            using (EngineHost.BuildingPrefabs())
            {
                soulbonds = new List<MetaUpgrade>();
                for (int i = 0; i < monsters.Count; i++)
                {
                    Monster monster = monsters[i].GetComponent<Monster>();
                    MetaUpgrade soulbond = Create(FirstSoulbondID + i, monster.Name, "", 30, ECollectibleLoot.Aether, EMetaUpgradeType.UnlockMonster);
                    soulbond.UnlockedMonster = monsters[i];
                    soulbonds.Add(soulbond);
                }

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
