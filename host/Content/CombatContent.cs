/*
 * Builds the host's combat prefabs in code and hands them to the game controller. CombatContent
 * keeps one Set per boot. Content creates it on first access, and a reset hook drops it so that
 * the next access builds a new one; the static shortcuts and Encounter all read through that Set.
 * The Set constructor makes everything in dependency order: the placeholder sprite and material
 * first, then buffs, actions, perks, types, traits and monsters, most of them registering in
 * Referenceables as they are made. Configure must then be called with a GameController to copy the
 * lists and prefab references into it and to build the HUD, number and effect prefabs it needs.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The combat content the host ships, assembled like prefabs: the default actions, a few buffs and debuffs, monster types,
    /// the Aethermancer and six monsters (player side: Fire, Water, Earth; enemy side: Wind, Earth, Wild), each with the default
    /// attack, two actions and a trait. Built once per boot (the engine's Reset destroys prefab assets), on first use.
    /// IDs 3000-3999 are combat's.
    /// </summary>
    public static class CombatContent
    {
        /// <summary>
        /// The Set of the current boot. It is null until Content first builds one, and null again
        /// after a reset has cleared it.
        /// </summary>
        private static Set current;

        /// <summary>
        /// A static constructor runs once, before the first use of any CombatContent member, so the
        /// hook is registered a single time however often the Set is rebuilt.
        /// </summary>
        static CombatContent()
        {
            // The hook only clears the field and builds nothing, so rebuilding stays lazy: the
            // first Content access after a reset makes a fresh Set instead of reusing prefabs the
            // reset has destroyed.
            EngineHost.RegisterResetHook(() => current = null);
        }

        /// <summary>The content of this boot.</summary>
        public static Set Content => current ??= new Set();

        // Shortcuts for the other parts of the host.
        public static List<GameObject> PlayerMonsters => Content.PlayerMonsters;
        /// <summary>
        /// Each of these shortcuts reads through Content on every access, so it may build the Set
        /// on first use. A list reference kept by a caller across a reset still points at the old
        /// Set's list.
        /// </summary>
        public static List<GameObject> EnemyMonsters => Content.EnemyMonsters;
        public static List<GameObject> AllMonsters => Content.AllMonsters;
        public static GameObject Aethermancer => Content.Aethermancer;
        public static GameObject Ambusher => Content.Ambusher;

        /// <summary>An encounter with these enemy prefabs (default: the first two enemy monsters) at enemy level 1, as a monster group holds it.</summary>
        public static MonsterEncounter Encounter(params GameObject[] enemies)
        {
            // Delegates with level 1. When no prefabs are passed, params yields an empty array,
            // and the other overload turns that into the default pair.
            return Encounter(1, enemies);
        }

        /// <summary>An encounter with these enemy prefabs at this enemy level (the biome's encounter set gives the level).</summary>
        public static MonsterEncounter Encounter(int level, params GameObject[] enemies)
        {
            // Every encounter built here is Regular, and the level is stored as given with no
            // range check.
            MonsterEncounter encounter = new MonsterEncounter { EncounterType = MonsterEncounter.EEncounterType.Regular, Level = level };
            // An explicit null and an empty array both fall back to EnemyMonsters[0] and [1]
            // (Galewing and Mudgrub). This needs at least two enemies in the Set, and the
            // constructor adds three.
            if (enemies == null || enemies.Length == 0)
                enemies = new[] { EnemyMonsters[0], EnemyMonsters[1] };
            // Prefabs are added in the order passed, each with the Normal shift; a prefab passed
            // twice is added twice.
            foreach (GameObject enemy in enemies)
                encounter.AddEnemy(enemy, EMonsterShift.Normal);
            return encounter;
        }

        /// <summary>
        /// One boot's worth of combat prefabs. The constructor fills the public fields and lists,
        /// and Configure later copies them into a GameController. Make helpers that register in
        /// Referenceables do so as a side effect, so the order of construction also fixes the order
        /// of that list.
        /// </summary>
        public class Set
        {
            // Default actions
            public GameObject DefaultAttack;
            /// <summary>
            /// Recover and Recover (casual) are built the same way below, as free self-target
            /// actions with a ResetPoise modifier; they differ only in ID and name.
            /// </summary>
            public GameObject ResetPoiseAction;
            public GameObject ResetPoiseActionCasual;

            /// <summary>The Aethermancer's opening blitz on a blitzed monster, one per element of the poise it breaks (Neutral: any other).</summary>
            public GameObject VoidBlitzNeutral, VoidBlitzWater, VoidBlitzFire, VoidBlitzWind, VoidBlitzEarth;

            /// <summary>The damage perk leveled enemies get (+1 damage per multiplier point).</summary>
            public GameObject PerkDamage;

            /// <summary>The perk a summon gives itself: it acts after its owner's action.</summary>
            public GameObject SummonActionPerk;

            // Buffs and debuffs (each a stat change per stack)
            public GameObject PowerBuff, BarrierBuff, RegenerationBuff, DodgeBuff, ForceBuff, AgeBuff, SidekickBuff, RedirectBuff, CookingBuff;
            public GameObject WeaknessDebuff, ArmorBreakDebuff, BurnDebuff, PoisonDebuff, BleedDebuff, TerrorDebuff;

            // Types
            public List<MonsterType> Types = new List<MonsterType>();

            // Monsters
            public GameObject Aethermancer;
            public List<GameObject> PlayerMonsters = new List<GameObject>();
            public List<GameObject> EnemyMonsters = new List<GameObject>();
            public List<GameObject> AllMonsters = new List<GameObject>();

            /// <summary>A champion-strength enemy whose crushing default attack ends a fight quickly (not part of the regular enemy pool).</summary>
            public GameObject Brute;

            /// <summary>An enemy that lies in wait beside loot and ambushes the player (the biome's ambush encounters).</summary>
            public GameObject Ambusher;

            /// <summary>Every prefab with a Referenceable (for the WorldData).</summary>
            public List<GameObject> Referenceables = new List<GameObject>();

            /// <summary>Blank placeholders for missing art.</summary>
            public Sprite BlankSprite;
            public Material SpriteMaterial;

            /// <summary>A sprite renderer with a blank sprite and the default sprite material, as Unity gives one.</summary>
            public SpriteRenderer AddSpriteRenderer(GameObject go)
            {
                // Used by SpritePrefab and MakeMonster. Every renderer it makes shares the one
                // BlankSprite and SpriteMaterial, so changing either one changes all of them.
                SpriteRenderer renderer = GameScenes.Add<SpriteRenderer>(go);
                renderer.sprite = BlankSprite;
                renderer.sharedMaterial = SpriteMaterial;
                return renderer;
            }

            public Set()
            {
                // A 16x16 texture cut as a single sprite with its pivot at the centre and 16
                // pixels per unit, so it spans one world unit. It and the material must exist
                // before the rest of the constructor runs, because every Make helper assigns
                // BlankSprite.
                BlankSprite = Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16);
                // Shader.Find looks up Unity's built-in sprite shader by name. AddSpriteRenderer
                // and UiPart both fall back to this material.
                SpriteMaterial = new Material(Shader.Find("Sprites/Default"));

                // Buffs and debuffs
                PowerBuff = MakeBuff(3001, "Power", EBuffType.Buff, "Deals 2 more damage per stack.", EStat.BaseDamageModifier, 2f);
                BarrierBuff = MakeBuff(3002, "Barrier", EBuffType.Buff, "Takes 2 less damage per stack.", EStat.Defense, 2f);
                RegenerationBuff = MakeBuff(3003, "Regeneration", EBuffType.Buff, "Heals 2 more per stack.", EStat.HealReceivedModifier, 2f);
                DodgeBuff = MakeBuff(3004, "Dodge", EBuffType.Buff, "10% evasion per stack until its next turn.", EStat.Evasion, 0.1f);
                ForceBuff = MakeBuff(3005, "Force", EBuffType.Buff, "10% critical chance per stack on its next action.", EStat.CritChance, 0.1f);
                AgeBuff = MakeBuff(3006, "Age", EBuffType.Buff, "Heals 1 more per stack.", EStat.HealBonus, 1f);
                SidekickBuff = MakeBuff(3007, "Sidekick", EBuffType.Buff, "Sidekick attacks deal 2 more damage per stack.", EStat.SidekickDamageBonus, 2f);
                RedirectBuff = MakeBuff(3008, "Redirect", EBuffType.Buff, "Shields 1 more per stack.", EStat.ShieldReceivedModifier, 1f);
                CookingBuff = MakeBuff(3009, "Well Fed", EBuffType.Buff, "Max health +2 per stack.", EStat.MaxHealth, 2f);
                WeaknessDebuff = MakeBuff(3020, "Weakness", EBuffType.Debuff, "Deals 2 less damage per stack.", EStat.BaseDamageModifier, -2f);
                ArmorBreakDebuff = MakeBuff(3021, "Frail", EBuffType.Debuff, "Takes 2 more damage per stack.", EStat.DamageTakenModifier, 2f);
                BurnDebuff = MakeBuff(3022, "Burn", EBuffType.Debuff, "Takes 1 more damage per stack.", EStat.DamageTakenModifier, 1f);
                PoisonDebuff = MakeBuff(3023, "Poison", EBuffType.Debuff, "Takes 1 more damage per stack.", EStat.DamageTakenModifier, 1f);
                BleedDebuff = MakeBuff(3024, "Bleed", EBuffType.Debuff, "Takes 1 more damage per stack.", EStat.DamageTakenModifier, 1f);
                TerrorDebuff = MakeBuff(3025, "Terror", EBuffType.Debuff, "Deals 1 less damage per stack.", EStat.BaseDamageModifier, -1f);
                // These flags are set after creation because MakeBuff takes no such options. Both
                // Poison and Bleed are marked as afflictions, and Configure later hands Poison's
                // Buff to Prefabs as the AfflictionDebuff.
                PoisonDebuff.GetComponent<Buff>().IsAfflictionDebuff = true;
                ForceBuff.GetComponent<Buff>().RemovedAfterMonsterAction = true; // for the monster's next action
                DodgeBuff.GetComponent<Buff>().RemoveAtRoundStart = true; // until the monster's next turn
                BleedDebuff.GetComponent<Buff>().IsAfflictionDebuff = true;

                // Default actions
                DefaultAttack = MakeAction(3100, "Attack", EActionType.DefaultAttack, EActionAnimationType.PhysicalAttack, ETargetType.SingleEnemy, new Aether(), "Deals {0} damage.");
                // Four damage for every monster's default attack, except the Brute, whose default
                // is overridden below with Crush.
                AddDamage(DefaultAttack, 4);
                ResetPoiseAction = MakeAction(3101, "Recover", EActionType.DefaultAction, EActionAnimationType.CastSpell, ETargetType.SelfOrOwner, new Aether(), "Recovers from stagger.");
                // Recover only resets poise: it has no damage, costs nothing and targets the
                // monster itself or its owner.
                GameScenes.Add<ActionModifyPoise>(ResetPoiseAction).ModifyType = ActionModifyPoise.EModifyType.ResetPoise;
                ResetPoiseActionCasual = MakeAction(3102, "Recover (casual)", EActionType.DefaultAction, EActionAnimationType.CastSpell, ETargetType.SelfOrOwner, new Aether(), "Recovers from stagger.");
                GameScenes.Add<ActionModifyPoise>(ResetPoiseActionCasual).ModifyType = ActionModifyPoise.EModifyType.ResetPoise;
                // Five blitz prefabs. Only the Neutral one keeps the action's own elements; each
                // of the others is pinned to one element in MakeVoidBlitz.
                VoidBlitzNeutral = MakeVoidBlitz(3103, EElement.Neutral);
                VoidBlitzWater = MakeVoidBlitz(3104, EElement.Water);
                VoidBlitzFire = MakeVoidBlitz(3105, EElement.Fire);
                VoidBlitzWind = MakeVoidBlitz(3106, EElement.Wind);
                VoidBlitzEarth = MakeVoidBlitz(3107, EElement.Earth);

                // MakePerk does not register in Referenceables, so both perks are added by hand
                // after their components are attached. PerkDamage adds 1 to BaseDamageModifier on
                // its own monster.
                PerkDamage = MakePerk(3350, "Perk Damage", "Strength", "More damage.", "Deals more damage.");
                PassiveStatModifier perkDamage = GameScenes.Add<PassiveStatModifier>(PerkDamage);
                perkDamage.AuraType = EAuraType.Self;
                perkDamage.Stat = EStat.BaseDamageModifier;
                perkDamage.ModifyType = PassiveStatModifier.EModifyType.Add;
                perkDamage.Value = 1f;
                Referenceables.Add(PerkDamage);
                SummonActionPerk = MakePerk(3351, "Perk Summon Action", "Minion", "Acts after its owner.", "Acts after its owner's action.");
                // The summon perk carries nothing but PassiveStartSummonAction, with its defaults.
                GameScenes.Add<PassiveStartSummonAction>(SummonActionPerk);
                Referenceables.Add(SummonActionPerk);

                // Types
                GameObject powerType = MakeType(EMonsterType.Power, PowerBuff);
                GameObject weaknessType = MakeType(EMonsterType.Weakness, WeaknessDebuff);

                // Actions
                GameObject fireball = MakeAction(3200, "Fireball", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, Cost(EElement.Fire, 1), "Deals {0} Fire damage.");
                AddDamage(fireball, 9);
                GameObject ignite = MakeAction(3201, "Ignite", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, Cost(EElement.Fire, 2), "Deals {0} Fire damage and applies Frail.");
                AddDamage(ignite, 6);
                // Two stacks of Frail at 2 DamageTakenModifier per stack, 4 in all.
                AddBuff(ignite, ArmorBreakDebuff, 2);
                GameObject tide = MakeAction(3202, "Tidal Wave", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.AllEnemies, Cost(EElement.Water, 2), "Deals {0} Water damage to all enemies.");
                AddDamage(tide, 5);
                GameObject mend = MakeAction(3203, "Mend", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleAlly, Cost(EElement.Water, 1), "Heals an ally.");
                // Mend has no damage component, only a heal of 10.
                GameScenes.Add<ActionHeal>(mend).HealAmount = 10;
                GameObject rockSlam = MakeAction(3204, "Rock Slam", EActionType.PhysicalAttack, EActionAnimationType.PhysicalAttack, ETargetType.SingleEnemy, Cost(EElement.Earth, 1), "Deals {0} Earth damage.");
                AddDamage(rockSlam, 8);
                GameObject harden = MakeAction(3205, "Harden", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleAlly, Cost(EElement.Neutral, 1), "Shields an ally and applies Barrier.");
                // Harden stacks two effects on one ally: a shield of 8 and one stack of Barrier.
                GameScenes.Add<ActionShield>(harden).ShieldAmount = 8;
                AddBuff(harden, BarrierBuff, 1);
                GameObject gust = MakeAction(3206, "Gust", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, Cost(EElement.Wind, 1), "Deals {0} Wind damage.");
                AddDamage(gust, 7);
                GameObject rally = MakeAction(3207, "Rally", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.AllAllies, Cost(EElement.Wind, 1), "Applies Power to all allies.");
                AddBuff(rally, PowerBuff, 1);
                GameObject hex = MakeAction(3208, "Hex", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, Cost(EElement.Wild, 1), "Deals {0} Wild damage and applies Weakness.");
                AddDamage(hex, 5);
                AddBuff(hex, WeaknessDebuff, 1);
                GameObject quake = MakeAction(3209, "Quake", EActionType.PhysicalAttack, EActionAnimationType.PhysicalAttack, ETargetType.AllEnemies, Cost(EElement.Earth, 2), "Deals {0} Earth damage to all enemies.");
                AddDamage(quake, 5);

                // A minion that a monster summons onto an ally: it acts after its owner until its essence runs out
                GameObject wispBolt = MakeAction(3219, "Wisp Bolt", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, new Aether(), "Deals {0} damage.");
                AddDamage(wispBolt, 3);
                // Built with the Summon and MonsterStatsSummon components. With a null trait and
                // type its action is not tagged, and with no stagger elements its StaggerDefines
                // list is empty. It is kept in no list of this Set, so Call Wisp is the only way
                // to reach it.
                GameObject wisp = MakeMonster<Summon, MonsterStatsSummon>(3415, "Wisp", EElement.Wild, 10, new[] { wispBolt }, null, null);
                // An essence of 3 and an empty list of perks for the owner are set on the summon
                // stats after MakeMonster has added them.
                wisp.GetComponent<MonsterStatsSummon>().BaseMaxEssence = 3;
                wisp.GetComponent<MonsterStatsSummon>().PerksToApplyToOwner = new List<PerkInfos>();
                wisp.GetComponent<MonsterAI>().CannotUseDefaultAttack = true; // it only acts through its owner (the summon action perk)
                GameObject callWisp = MakeAction(3218, "Call Wisp", EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleAlly, Cost(EElement.Neutral, 1), "Summons a Wisp onto an ally.");
                // The summon action points at the wisp prefab itself, not at a copy.
                GameScenes.Add<ActionSummon>(callWisp).Summon = wisp;

                // Actions that only level-ups offer (SkillPicker rolls three the monster can use: one of its elements, not known yet)
                GameObject tremor = MakeAction(3211, "Tremor", EActionType.PhysicalAttack, EActionAnimationType.PhysicalAttack, ETargetType.SingleEnemy, Cost(EElement.Earth, 1), "Deals {0} Earth damage.");
                // Tremor is both a level-up option and one of Jotunn's start actions below.
                AddDamage(tremor, 7);
                List<GameObject> levelUpActions = new List<GameObject> { tremor };
                // Nine two-element spells, each targeting a single enemy. A tuple names the ID,
                // the name and the two aether elements of the cost.
                foreach ((int id, string name, EElement first, EElement second) in new[] { (3212, "Scorch", EElement.Fire, EElement.Fire), (3213, "Steam", EElement.Fire, EElement.Water),
                             (3214, "Magma", EElement.Fire, EElement.Earth), (3215, "Frost", EElement.Water, EElement.Water), (3216, "Mudslide", EElement.Water, EElement.Earth), (3217, "Boulder", EElement.Earth, EElement.Earth),
                             (3220, "Squall", EElement.Wind, EElement.Wind), (3221, "Hailstorm", EElement.Water, EElement.Wind), (3222, "Sandstorm", EElement.Wind, EElement.Earth) })
                {
                    // The second one-aether cost is added to the first. Scorch (Fire, Fire) costs
                    // two Fire, and Steam (Fire, Water) costs one Fire and one Water.
                    Aether cost = Cost(first, 1);
                    cost.Add(Cost(second, 1));
                    GameObject action = MakeAction(id, name, EActionType.Spell, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, cost, "Deals {0} damage.");
                    // A pure pair deals 10 and a mixed pair deals 12, so Scorch deals 10 and Steam
                    // 12.
                    AddDamage(action, first == second ? 10 : 12);
                    levelUpActions.Add(action);
                }

                // Traits
                GameObject toughness = MakeTrait(3300, "Toughness", "Max health +10.", EStat.MaxHealth, 10f);
                GameObject ferocity = MakeTrait(3301, "Ferocity", "Damage +2.", EStat.BaseDamageModifier, 2f);
                GameObject thickSkin = MakeTrait(3302, "Thick Skin", "Defense +1.", EStat.Defense, 1f);
                GameObject keenEye = MakeTrait(3303, "Keen Eye", "Critical chance +10%.", EStat.CritChance, 0.1f);
                GameObject kindled = MakeTrait(3304, "Kindled", "Fire damage +3.", EStat.FireDamageModifier, 3f);
                GameObject tidal = MakeTrait(3305, "Tidal", "Water damage +3.", EStat.WaterDamageModifier, 3f);
                GameObject stonebound = MakeTrait(3306, "Stonebound", "Earth damage +3.", EStat.EarthDamageModifier, 3f);

                // Player monsters
                PlayerMonsters.Add(MakeMonster(3400, "Cherufe", EElement.Fire, 40, new[] { fireball, ignite }, ferocity, powerType, EElement.Water, EElement.Earth));
                PlayerMonsters.Add(MakeMonster(3401, "Nixe", EElement.Water, 36, new[] { tide, mend, callWisp }, toughness, weaknessType, EElement.Fire, EElement.Wind));
                PlayerMonsters.Add(MakeMonster(3402, "Jotunn", EElement.Earth, 44, new[] { rockSlam, harden, quake, tremor }, thickSkin, powerType, EElement.Wind, EElement.Wild)); // a full set: a new action replaces one

                // Enemy monsters
                EnemyMonsters.Add(MakeMonster(3410, "Galewing", EElement.Wind, 30, new[] { gust, rally }, keenEye, powerType, EElement.Fire, EElement.Earth));
                EnemyMonsters.Add(MakeMonster(3411, "Mudgrub", EElement.Earth, 34, new[] { rockSlam, quake }, toughness, weaknessType, EElement.Wind, EElement.Water));
                EnemyMonsters.Add(MakeMonster(3412, "Hexmoth", EElement.Wild, 28, new[] { hex, gust, callWisp, harden }, ferocity, weaknessType, EElement.Fire, EElement.Water));
                // What the enemies' AI tries first each turn when their aether allows it (the default attack comes last)
                Script(EnemyMonsters[0], gust);
                Script(EnemyMonsters[1], rockSlam);
                Script(EnemyMonsters[2], callWisp, harden, hex); // once a minion for an ally, once a shield and Barrier, then its spell
                // Take(2) picks the first two entries Script appended, Call Wisp and Harden, and
                // gives each a UseOnce condition; Hex keeps an empty condition list. This relies
                // on Scripting holding only these three entries in this order.
                foreach (MonsterAIAction once in EnemyMonsters[2].GetComponent<MonsterAI>().Scripting.Take(2))
                    once.Conditions.Add(new MonsterAIActionCondition { Condition = MonsterAIActionCondition.ECondition.UseOnce });

                // Crush is typed as a default attack and is free. It is not in any type's pool,
                // only the Brute's override.
                GameObject crush = MakeAction(3210, "Crush", EActionType.DefaultAttack, EActionAnimationType.PhysicalAttack, ETargetType.SingleEnemy, new Aether(), "Deals {0} damage.");
                AddDamage(crush, 45);
                // Gravelord: 120 health and poise in three elements. It is left out of
                // EnemyMonsters, so the default Encounter does not pick it, but AllMonsters
                // includes it.
                Brute = MakeMonster(3413, "Gravelord", EElement.Earth, 120, new[] { quake, harden }, thickSkin, powerType, EElement.Fire, EElement.Water, EElement.Wind);
                // Replaces the 4-damage default attack with Crush's 45 for this monster only.
                Brute.GetComponent<SkillManager>().DefaultAttackOverride = crush;
                // Mimicap is scripted to try Hex first. It is also kept out of EnemyMonsters and
                // added to AllMonsters separately.
                Ambusher = MakeMonster(3414, "Mimicap", EElement.Wild, 32, new[] { hex, rockSlam }, keenEye, weaknessType, EElement.Fire, EElement.Wind);
                Script(Ambusher, hex);
                // The ambush settings are stored on the prefab as given; the overworld code reads
                // them from there.
                OverworldMonsterBehaviour lurking = Ambusher.AddComponent<OverworldMonsterBehaviour>();
                lurking.OverWorldBehaviour = EOverWorldBehaviour.Ambush;
                lurking.IsAmbushMonster = true;
                lurking.OnlyGenerateOneAmbushMonsterPerEncounter = true;
                lurking.AmbushMonsterTriggerMultiplier = 3f;
                lurking.TimePointWhenYouCanStartParrying = 0.5f;

                // The skill pools of the types: every action and trait (the level-up choice takes what a monster can use; a monster
                // keeps up to four traits and is offered three new ones)
                foreach (MonsterType monsterType in Types)
                {
                    // Concat keeps the order: the ten base actions, then the ten in levelUpActions
                    // (Tremor and the nine pairs), 20 in all. Call Wisp, Wisp Bolt, Crush, the
                    // default actions and the blitzes are not in the pool.
                    monsterType.Actions = new List<GameObject> { fireball, ignite, tide, mend, rockSlam, harden, gust, rally, hex, quake }.Concat(levelUpActions).Select(x => x.GetComponent<BaseAction>()).ToList();
                    // The seven traits, all of them, in creation order.
                    monsterType.Traits = new[] { toughness, ferocity, thickSkin, keenEye, kindled, tidal, stonebound }.Select(x => x.GetComponent<Trait>()).ToList();
                }

                // Order: three player monsters, three enemies, the Brute and the Ambusher, eight
                // in all. The wisp and the Aethermancer are not included.
                AllMonsters.AddRange(PlayerMonsters);
                AllMonsters.AddRange(EnemyMonsters);
                AllMonsters.Add(Brute);
                AllMonsters.Add(Ambusher);

                // The Aethermancer (the player's avatar in combat; acts through the player's items, not in the turn order)
                Aethermancer = MakeMonster(3499, "Aethermancer", EElement.Wild, 50, new GameObject[0], null, null, EElement.Any);
                Aethermancer.GetComponent<MonsterAI>().ExcludedFromTurnOrder = true;
            }

            /// <summary>
            /// Call once per controller, after construction. Every list here is appended to with
            /// AddRange, so a second call on the same controller would list every monster, type and
            /// referenceable twice.
            /// </summary>
            public void Configure(GameController gameController)
            {
                gameController.CompleteMonsterList.AddRange(AllMonsters);
                gameController.ActiveMonsterList.AddRange(AllMonsters);
                gameController.MonsterTypes.AddRange(Types);
                // Six level-ups alternating spell and trait, starting with a spell.
                gameController.LevelUpDefine.AddRange(new[]
                {
                    SkillPicker.ELevelUpType.PickSpell, SkillPicker.ELevelUpType.PickTrait, SkillPicker.ELevelUpType.PickSpell,
                    SkillPicker.ELevelUpType.PickTrait, SkillPicker.ELevelUpType.PickSpell, SkillPicker.ELevelUpType.PickTrait,
                });
                gameController.WorldData.Referenceables.AddRange(Referenceables);

                Prefabs prefabs = gameController.GetComponent<Prefabs>();
                prefabs.DefaultAttack = DefaultAttack;
                prefabs.ResetPoiseAction = ResetPoiseAction;
                prefabs.ResetPoiseActionCasual = ResetPoiseActionCasual;
                prefabs.VoidBlitzNeutral = VoidBlitzNeutral;
                prefabs.VoidBlitzWater = VoidBlitzWater;
                prefabs.VoidBlitzFire = VoidBlitzFire;
                prefabs.VoidBlitzWind = VoidBlitzWind;
                prefabs.VoidBlitzEarth = VoidBlitzEarth;
                prefabs.PowerBuff = PowerBuff;
                prefabs.AgeBuff = AgeBuff;
                prefabs.BarrierBuff = BarrierBuff;
                prefabs.SidekickBuff = SidekickBuff;
                prefabs.RegenerationBuff = RegenerationBuff;
                prefabs.RedirectBuff = RedirectBuff;
                prefabs.CookingBuff = CookingBuff;
                prefabs.DodgeBuff = DodgeBuff;
                prefabs.ForceBuff = ForceBuff;
                prefabs.BurnDebuff = BurnDebuff;
                prefabs.ArmorBreakDebuff = ArmorBreakDebuff;
                prefabs.PoisonDebuff = PoisonDebuff;
                prefabs.BleedDebuff = BleedDebuff;
                prefabs.WeaknessDebuff = WeaknessDebuff;
                prefabs.TerrorDebuff = TerrorDebuff;
                // Poison's Buff component doubles as the affliction debuff.
                prefabs.AfflictionDebuff = PoisonDebuff.GetComponent<Buff>();
                // The two lists hold five buffs and five debuffs. The remaining buffs and Bleed
                // reach Prefabs through their own fields above.
                prefabs.AllBuffs = new List<Buff> { PowerBuff.GetComponent<Buff>(), BarrierBuff.GetComponent<Buff>(), RegenerationBuff.GetComponent<Buff>(), DodgeBuff.GetComponent<Buff>(), ForceBuff.GetComponent<Buff>() };
                prefabs.AllDebuffs = new List<Buff> { WeaknessDebuff.GetComponent<Buff>(), ArmorBreakDebuff.GetComponent<Buff>(), BurnDebuff.GetComponent<Buff>(), PoisonDebuff.GetComponent<Buff>(), TerrorDebuff.GetComponent<Buff>() };
                prefabs.AethermancerMonster = Aethermancer;
                prefabs.PerkDamage = PerkDamage;
                prefabs.SummonActionPerk = SummonActionPerk;
                // Taken as DialogueContent holds it when Configure runs.
                prefabs.DialogueCharacters = DialogueContent.Characters;
                // Visual parts instantiated per monster in combat (HUDs, target marker, shadow), assembled like the UI prefabs
                UiPrefabBuilder.ListSizes["EnemyMonsterHUD.AdditionalActionPreviews"] = 2;
                prefabs.EnemyMonsterHUD = UiPart<EnemyMonsterHUD>();
                // The true argument includes inactive children. Each preview element gets three
                // blank sprites in a fresh list.
                foreach (TargetPreviewElement element in prefabs.EnemyMonsterHUD.GetComponentsInChildren<TargetPreviewElement>(true))
                    element.ElementLineSprites = Sprites(3);
                // The health bar gets a UISorting component on its root, next to what UiPart adds.
                prefabs.PlayerMonsterHealthBar = UiPart<PlayerMonsterHealthBar>(typeof(UISorting));
                prefabs.TargetVisual = UiPart<TargetVisuals>();
                prefabs.MonsterShadow = UiPart<MonsterShadow>();
                prefabs.MonsterTriggerView = UiPart<MonsterTriggerView>();
                prefabs.SummonEssenceDisplay = UiPart<SummonEssenceDisplay>();
                // A bare sprite prefab with no VFX timer, unlike the effects below.
                prefabs.SelectionVisual = SpritePrefab("SelectionVisual");

                // Numbers that pop up over a monster
                prefabs.NumberDamage = Number("NumberDamage", EDamageNumberType.Damage);
                prefabs.NumberDamageCritical = Number("NumberDamageCritical", EDamageNumberType.Damage);
                prefabs.NumberHeal = Number("NumberHeal", EDamageNumberType.Heal);
                prefabs.NumberHealCritical = Number("NumberHealCritical", EDamageNumberType.Heal);
                prefabs.NumberShield = Number("NumberShield", EDamageNumberType.Shield);
                // The mana and text numbers share the Text type.
                prefabs.NumberMana = Number("NumberMana", EDamageNumberType.Text);
                prefabs.NumberText = Number("NumberText", EDamageNumberType.Text);
                prefabs.NumberCorruption = Number("NumberCorruption", EDamageNumberType.Corruption);
                prefabs.NumberCleanseCorruption = Number("NumberCleanseCorruption", EDamageNumberType.Corruption);
                prefabs.NumberBuff = Number("NumberBuff", EDamageNumberType.Buff);
                prefabs.NumberDebuff = Number("NumberDebuff", EDamageNumberType.Debuff);

                // Effects (play for their duration, then go)
                prefabs.VFXStagger = Vfx("VFXStagger");
                prefabs.VFXPlayerSpotted = Vfx("VFXPlayerSpotted");
                prefabs.VFXMonsterTrigger = Vfx("VFXMonsterTrigger");
                prefabs.VFXHeal = Vfx("VFXHeal");
                prefabs.VFXShield = Vfx("VFXShield");
                prefabs.VFXRetaliateStart = Vfx("VFXRetaliateStart");
                prefabs.VFXRetaliate = Vfx("VFXRetaliate");
                // Like SelectionVisual, this is a plain sprite prefab, not a timed effect.
                prefabs.VFXShiftedMonster = SpritePrefab("VFXShiftedMonster");
                prefabs.VFXRemovePoise = new List<GameObject>();
                // One prefab per aether type. Each name ends with the EElement name for that
                // index, so the list order follows EElement's numbering.
                for (int i = 0; i < Aether.AetherTypes; i++)
                    prefabs.VFXRemovePoise.Add(Vfx("VFXRemovePoise" + (EElement)i));
                prefabs.TraitTriggerFallback = BlankSprite;

                // Every list is separate but holds seven references to the same BlankSprite.
                prefabs.ElementIcons = Sprites(7);
                prefabs.ElementIconsSmall = Sprites(7);
                prefabs.ElementIconsSmallEmpty = Sprites(7);
                prefabs.ElementIconsSmallFilled = Sprites(7);
                prefabs.ElementBackgroundBig = Sprites(7);
                prefabs.ElementBorder3 = Sprites(7);
                prefabs.ElementDetails = Sprites(7);
            }

            /// <summary>A HUD part built like the UI prefabs; its bars fade and flash through a ColorTween each.</summary>
            private GameObject UiPart<T>(params System.Type[] companions) where T : Component
            {
                // The builder makes the part's component, and its GameObject becomes the prefab.
                GameObject go = UiPrefabBuilder.Prefab<T>().gameObject;
                // Companions go on the root object only.
                foreach (System.Type companion in companions)
                    go.AddComponent(companion);
                // Only containers without a BuffPrefab get one, and inactive children are
                // included.
                foreach (BuffContainer buffs in go.GetComponentsInChildren<BuffContainer>(true))
                {
                    if (buffs.BuffPrefab == null)
                        buffs.BuffPrefab = UiPrefabBuilder.Prefab<BuffView>().gameObject;
                }
                // Every SpriteRenderer in the part is treated as a bar. A missing material falls
                // back to the shared sprite material.
                foreach (SpriteRenderer bar in go.GetComponentsInChildren<SpriteRenderer>(true))
                {
                    if (bar.sharedMaterial == null)
                        bar.sharedMaterial = SpriteMaterial;
                    // A ColorTween is added only where none exists, and it starts disabled, so it
                    // stays idle until something enables it.
                    if (bar.GetComponent<ColorTween>() == null)
                        GameScenes.Add<ColorTween>(bar.gameObject).enabled = false;
                }
                return go;
            }

            private GameObject SpritePrefab(string name)
            {
                GameObject go = EngineHost.CreatePrefab(name);
                AddSpriteRenderer(go);
                return go;
            }

            /// <summary>
            /// A floating text prefab that needs no further setup: the DamageNumber type picks its
            /// kind, and the tween fades it out.
            /// </summary>
            private static GameObject Number(string name, EDamageNumberType type)
            {
                GameObject go = EngineHost.CreatePrefab(name);
                GameScenes.Add<TMPro.TextMeshPro>(go);
                GameScenes.Add<DamageNumber>(go).numberType = type;
                ColorTween fade = GameScenes.Add<ColorTween>(go);
                fade.Trigger = ETweenTrigger.Awake;
                // Opaque white to fully transparent white over 1.5 seconds, linearly. Only alpha
                // changes.
                fade.TweenData = new ColorTweenData { startColor = Color.white, endColor = new Color(1f, 1f, 1f, 0f), duration = 1.5f, type = ColorTweenType.Linear };
                return go;
            }

            private static GameObject Vfx(string name)
            {
                GameObject go = EngineHost.CreatePrefab(name);
                GameScenes.Add<VFX>(go).Duration = 0.5f;
                return go;
            }

            /// <summary>
            /// Returns a new list of count references to BlankSprite. A count of zero gives an
            /// empty list.
            /// </summary>
            private List<Sprite> Sprites(int count)
            {
                List<Sprite> sprites = new List<Sprite>();
                for (int i = 0; i < count; i++)
                    sprites.Add(BlankSprite);
                return sprites;
            }

            /// <summary>
            /// One element with an amount, wrapped in a fresh Aether.
            /// </summary>
            private static Aether Cost(EElement element, int amount)
            {
                return new Aether(element, amount);
            }

            /// <summary>
            /// Makes a stacking buff prefab that carries one Self stat modifier, registers it and
            /// returns it. MaxStacks is 5 for every buff, so Power tops out at 5 stacks of 2.
            /// </summary>
            private GameObject MakeBuff(int id, string name, EBuffType type, string description, EStat stat, float valuePerStack)
            {
                GameObject go = EngineHost.CreatePrefab(name);
                Buff buff = GameScenes.Add<Buff>(go);
                buff.ID = id;
                buff.Name = name;
                buff.BuffType = type;
                buff.MaxStacks = 5;
                buff.Description = description;
                buff.Icon = BlankSprite;
                buff.MonsterHUDIcon = BlankSprite;
                buff.MonsterHUDIconSmall = BlankSprite;
                PassiveStatModifier modifier = GameScenes.Add<PassiveStatModifier>(go);
                modifier.AuraType = EAuraType.Self; // on its own monster only (not an aura)
                modifier.Stat = stat;
                // The sign picks the operation and the magnitude is kept. Weakness at -2 becomes
                // Subtract 2, Power at 2 becomes Add 2, and 0 becomes Add 0.
                modifier.ModifyType = valuePerStack >= 0 ? PassiveStatModifier.EModifyType.Add : PassiveStatModifier.EModifyType.Subtract;
                modifier.Value = Mathf.Abs(valuePerStack);
                // The value is per stack, so three stacks of Weakness stand for 6.
                modifier.MultiplyByStacks = true;
                Referenceables.Add(go);
                return go;
            }

            /// <summary>
            /// A Perk prefab with texts and the blank icon. Unlike the other Make helpers it does
            /// not register in Referenceables.
            /// </summary>
            private GameObject MakePerk(int id, string prefabName, string name, string shortDescription, string description)
            {
                GameObject go = EngineHost.CreatePrefab(prefabName);
                Perk perk = GameScenes.Add<Perk>(go);
                perk.ID = id;
                perk.Name = name;
                perk.ShortDescription = shortDescription;
                perk.Description = description;
                perk.Icon = BlankSprite;
                return go;
            }

            /// <summary>
            /// Makes an action prefab named after the action, with the given type, animation,
            /// target and cost, and all icons blank. The caller adds the effect components
            /// afterwards.
            /// </summary>
            private GameObject MakeAction(int id, string name, EActionType actionType, EActionAnimationType animationType, ETargetType targetType, Aether cost, string description)
            {
                GameObject go = EngineHost.CreatePrefab(name);
                BaseAction action = GameScenes.Add<BaseAction>(go);
                action.ID = id;
                action.Name = name;
                                action.ActionType = actionType;
                action.AnimationType = animationType;
                action.TargetType = targetType;
                action.Cost = cost;
                action.Icon = BlankSprite;
                action.ActionIconBig = BlankSprite;
                action.ActionIconSmall = BlankSprite;
                action.ActionIconCutSmall = BlankSprite;
                // Registered before the caller adds its damage, buff or poise parts.
                Referenceables.Add(go);
                return go;
            }

            /// <summary>An aether blitz: it breaks the blitzed monster's poise (GameplaySettings' blitz damage, more from a height).</summary>
            private GameObject MakeVoidBlitz(int id, EElement element)
            {
                // Named by element, for example Aether Blitz Water. It is free and has no damage
                // component, only the poise modifier added below.
                GameObject go = MakeAction(id, "Aether Blitz " + element, EActionType.DefaultAction, EActionAnimationType.CastSpell, ETargetType.SingleEnemy, new Aether(), "Breaks the blitzed monster's poise.");
                // Neutral leaves ElementsOverride unset, so only the four other blitzes are pinned
                // to one element.
                if (element != EElement.Neutral)
                    go.GetComponent<BaseAction>().ElementsOverride = new List<EElement> { element };
                GameScenes.Add<ActionModifyPoise>(go).ModifyType = ActionModifyPoise.EModifyType.RemovePoiseVoidBlitz;
                return go;
            }

            /// <summary>
            /// Each call adds a new ActionDamage component, so calling it twice on one action gives
            /// two damage parts.
            /// </summary>
            private static void AddDamage(GameObject action, int damage)
            {
                ActionDamage actionDamage = GameScenes.Add<ActionDamage>(action);
                actionDamage.Damage = damage;
                FxContent.AddActionVfx(action, null, 0f); // its hit effect on the target, at the impact (the action can end at once)
            }

            private static void AddBuff(GameObject action, GameObject buff, int stacks)
            {
                // Like AddDamage, each call adds its own component. The list of one buff
                // definition is written by field name through Serialized.Set.
                ActionApplyBuff applyBuff = GameScenes.Add<ActionApplyBuff>(action);
                applyBuff.ApplyType = ActionApplyBuff.EApplyType.AllListedBuffs;
                Serialized.Set(applyBuff, "Buffs", new List<ActionApplyBuff.BuffDefine> { new ActionApplyBuff.BuffDefine { Buff = buff, Stacks = stacks } });
            }

            /// <summary>
            /// Like MakeBuff, but flat: an Add modifier on one stat that does not scale with
            /// stacks.
            /// </summary>
            private GameObject MakeTrait(int id, string name, string description, EStat stat, float value)
            {
                GameObject go = EngineHost.CreatePrefab(name);
                Trait trait = GameScenes.Add<Trait>(go);
                trait.ID = id;
                trait.Name = name;
                trait.Description = description;
                trait.Icon = BlankSprite;
                PassiveStatModifier modifier = GameScenes.Add<PassiveStatModifier>(go);
                modifier.AuraType = EAuraType.Self; // on its own monster only (not an aura)
                modifier.Stat = stat;
                modifier.ModifyType = PassiveStatModifier.EModifyType.Add;
                modifier.Value = value;
                Referenceables.Add(go);
                return go;
            }

            /// <summary>
            /// Makes a type prefab named like Power Type, with the enum name as its description and
            /// the buff's Buff as its associated buff. It appends the type to Types and does not
            /// register in Referenceables.
            /// </summary>
            private GameObject MakeType(EMonsterType type, GameObject buff)
            {
                GameObject go = EngineHost.CreatePrefab(type + " Type");
                MonsterType monsterType = GameScenes.Add<MonsterType>(go);
                monsterType.Type = type;
                monsterType.Description = type.ToString();
                monsterType.IsDisplayedInTooltip = true;
                monsterType.AssociatedBuff = buff.GetComponent<Buff>();
                monsterType.TypeIcon = BlankSprite;
                Types.Add(monsterType);
                return go;
            }

            /// <summary>
            /// The ordinary monster, with the Monster and MonsterStats components.
            /// </summary>
            private GameObject MakeMonster(int id, string name, EElement element, int maxHealth, GameObject[] actions, GameObject trait, GameObject type, params EElement[] stagger)
            {
                return MakeMonster<Monster, MonsterStats>(id, name, element, maxHealth, actions, trait, type, stagger);
            }

            /// <summary>A monster prefab with these monster and stats components (a summon has its own).</summary>
            private GameObject MakeMonster<TMonster, TStats>(int id, string name, EElement element, int maxHealth, GameObject[] actions, GameObject trait, GameObject type, params EElement[] stagger)
                where TMonster : Monster where TStats : MonsterStats
            {
                GameObject go = EngineHost.CreatePrefab(name);
                AddSpriteRenderer(go);

                Monster monster = GameScenes.Add<TMonster>(go);
                monster.ID = id;
                // ID and MonID both take the same value.
                monster.MonID = id;
                monster.Name = name;
                monster.Description = name;
                monster.PortraitSpriteSmall = BlankSprite;
                monster.MonsterTriggerIcon = BlankSprite;
                monster.AttackAnimationType = EAttackAnimationType.WalkAttack;
                GameObject focusPoint = GameScenes.Child(go, "FocusPoint"); // what the inspector's portrait centres on (Monster.GetFocusPointOffset)
                // Placed 16 units above the root in local space. The Transform is written by field
                // name through Serialized.Set.
                focusPoint.transform.localPosition = new Vector3(0f, 16f, 0f);
                Serialized.Set(monster, "FocusPoint", focusPoint.transform);
                AkBank soundbank = GameScenes.Add<AkBank>(go);
                // For example SB_Monster_Cherufe.
                soundbank.data.Name = "SB_Monster_" + name;
                monster.Soundbank = soundbank;

                // Only base max health is set; the rest of the stats keep their defaults.
                GameScenes.Add<TStats>(go).BaseMaxHealth = maxHealth;

                SkillManager skills = GameScenes.Add<SkillManager>(go);
                // Every monster here is an Attacker and has exactly one element.
                skills.MainType = EMonsterMainType.Attacker;
                skills.Elements = new List<EElement> { element };
                // A copy of the array, so the list and the caller's array are independent.
                skills.StartActions = new List<GameObject>(actions);
                skills.SignatureTrait = trait;
                if (type != null)
                {
                    skills.MonsterTypes = new List<GameObject> { type };
                    foreach (GameObject action in actions)
                    {
                        // Shared actions collect types without duplicates. Quake goes to Jotunn
                        // (Power), Mudgrub (Weakness) and Gravelord (Power) and ends with two
                        // types.
                        if (!action.GetComponent<BaseAction>().Types.Contains(type))
                            action.GetComponent<BaseAction>().Types.Add(type);
                    }
                }
                skills.StaggerDefines = new List<StaggerDefine>();
                foreach (EElement poiseElement in stagger)
                    skills.StaggerDefines.Add(new StaggerDefine { Element = poiseElement, Hits = 1 });

                // Added with its defaults. Script, the wisp setup and the Aethermancer setup all
                // look this component up afterwards.
                GameScenes.Add<MonsterAI>(go);

                MonsterAnimator animator = GameScenes.Add<MonsterAnimator>(go);
                animator.CombatIdle = Clip("Idle", 0.5f, true);
                animator.CombatAttackJump = Clip("AttackJump", 0.2f);
                animator.CombatAttack = Clip("Attack", 0.3f);
                animator.CombatAttackEnd = Clip("AttackEnd", 0.2f);
                animator.CombatJumpBack = Clip("JumpBack", 0.2f);
                animator.CombatCastStart = Clip("CastStart", 0.2f);
                animator.CombatCast = Clip("Cast", 0.3f);
                animator.CombatCastEnd = Clip("CastEnd", 0.2f);
                animator.CombatHit = Clip("Hit", 0.2f);
                animator.CombatDeath = Clip("Death", 0.5f);
                animator.CombatIntro = Clip("Intro", 0.3f);
                animator.CombatOrderStart = Clip("OrderStart", 0.1f);
                animator.CombatOrderLoop = Clip("OrderLoop", 0.3f, true);
                animator.CombatOrderEnd = Clip("OrderEnd", 0.1f);
                animator.CombatSelectTransition = Clip("SelectTransition", 0.1f);
                animator.CombatSelectCancel = Clip("SelectCancel", 0.1f);
                animator.CombatSelectLoop = Clip("SelectLoop", 0.3f, true);
                // All five exploration directions share one idle clip, and the next line does the
                // same for running.
                animator.IdleDown = animator.IdleTop = animator.IdleHorizontal = animator.IdleTopDiagonal = animator.IdleDownDiagonal = Clip("ExplorationIdle", 0.5f, true);
                animator.RunDown = animator.RunTop = animator.RunHorizontal = animator.RunTopDiagonal = animator.RunDownDiagonal = Clip("Run", 0.5f, true);
                animator.Ambush = Clip("Ambush", 0.4f);
                animator.Hidden = Clip("Hidden", 0.4f, true);

                // Registered last, after all components are in place.
                Referenceables.Add(go);
                return go;
            }

            private static void Script(GameObject monster, params GameObject[] actions)
            {
                foreach (GameObject action in actions)
                    monster.GetComponent<MonsterAI>().Scripting.Add(new MonsterAIAction { Action = action, Conditions = new List<MonsterAIActionCondition>() });
            }

            private static AnimationClip Clip(string name, float length, bool loop = false)
            {
                // An empty clip with the given name, length and loop flag. No curves are added, so
                // it animates nothing.
                AnimationClip clip = new AnimationClip { name = name, length = length, isLooping = loop };
                return clip;
            }
        }
    }
}
