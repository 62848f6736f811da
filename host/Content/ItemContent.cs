/*
 * Builds every item prefab of a run lazily and caches it in static fields: each public property
 * first calls Build, which returns at once when the cache is filled and otherwise creates all
 * items, actions, affixes, loot and mementos in one pass. CreateItem, CreateAction and CreateAffix
 * register each GameObject they make in referenceables, so that list grows only while Build runs.
 * The merchant is built separately on the first MerchantPrefab read, after Build. List properties
 * return new lists, so callers cannot change the cached lists, although the prefabs inside them
 * are shared.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The items, as the game's item prefabs are assembled (a BaseItem Referenceable with its name, price and blank icons): the special
    /// items (blank memento, monster soul, exp item), equipment (each rarity links its upgraded version; passive effects on the prefab) and
    /// consumables. Rebuilt after an EngineHost.Reset.
    /// </summary>
    public static class ItemContent
    {
        /// <summary>
        /// Special item IDs; CreateItem writes each into BaseItem.ID, and none of them may equal
        /// another item's ID in the Referenceables list.
        /// </summary>
        public const int BlankMementoID = 8001;
        public const int MonsterSoulID = 8002;
        public const int ExpItemID = 8003;

        /// <summary>
        /// CreateEquipmentLine gives a line its IDs as firstId + 0, 1 and 2 for common, rare and
        /// epic, so 8101 yields 8102 and 8103; the Rare and Epic constants match only while they
        /// stay equal to those sums.
        /// </summary>
        public const int SwordCommonID = 8101;
        public const int SwordRareID = 8102;
        public const int SwordEpicID = 8103;
        /// <summary>
        /// Same block rule as the sword: 8111 is passed to CreateEquipmentLine and 8112 and 8113
        /// are derived from it.
        /// </summary>
        public const int AmuletCommonID = 8111;
        public const int AmuletRareID = 8112;
        public const int AmuletEpicID = 8113;

        /// <summary>
        /// Item IDs of the consumables; their combat actions get the separate 825x IDs below
        /// through CreateAction.
        /// </summary>
        public const int CaptureActionID = 8201;
        public const int HealingDraughtID = 8202;
        public const int AetherBombID = 8203;
        /// <summary>
        /// Written to BaseAction.ID, not to an item; each pairs with the item ID fifty below it.
        /// </summary>
        public const int CaptureActionActionID = 8251;
        public const int HealingDraughtActionID = 8252;
        public const int AetherBombActionID = 8253;

        /// <summary>
        /// Perk IDs for the equipment affixes, set in CreateAffix: 830x common, 8311 rare, 8321
        /// curse.
        /// </summary>
        public const int SharpAffixID = 8301;
        public const int SturdyAffixID = 8302;
        public const int VitalAffixID = 8303;
        public const int MightyAffixID = 8311;
        public const int FrailAffixID = 8321;

        /// <summary>Mementos: 8400 + the index of the monster in CombatContent.AllMonsters.</summary>
        public const int FirstMementoID = 8400;
        /// <summary>Shifted mementos: 8450 + the index of the monster in CombatContent.AllMonsters.</summary>
        public const int FirstShiftedMementoID = 8450;

        /// <summary>
        /// Cache filled by Build; null until the first property read.
        /// </summary>
        private static BlankMemento blankMemento;
        private static MonsterSoul monsterSoul;
        private static ExpItem expItem;
        /// <summary>
        /// Order is sword common, rare, epic, then amulet common, rare, epic; Equipments relies on
        /// this to pick indices 0 and 3.
        /// </summary>
        private static List<Equipment> equipments;
        private static ConsumableCaptureAction captureAction;
        private static List<Consumable> consumables;
        private static List<PerkInfos> commonAffixes;
        private static List<PerkInfos> rareAffixes;
        private static List<PerkInfos> curseAffixes;
        private static List<MonsterMemento> mementos;
        /// <summary>
        /// Replaced by a new list at the start of each full Build, so a rebuild does not keep the
        /// previous prefabs.
        /// </summary>
        private static List<GameObject> referenceables;
        /// <summary>
        /// Built on its own in MerchantPrefab; Build neither creates nor clears it.
        /// </summary>
        private static GameObject merchantPrefab;
        /// <summary>
        /// The three pick-ups; created by Build but kept out of referenceables.
        /// </summary>
        private static CollectibleLoot goldLoot;
        private static CollectibleLoot aetherCrystalLoot;
        private static CollectibleLoot lurkerToothLoot;

        /// <summary>
        /// The merchant the PropGenerator places in a run (PropGenerator.MerchantPrefab): MerchantInteractable with the game's stock and
        /// discount settings (2 equipment, 1 soul or blank memento, 1 consumable; 2 items 34% off), its idle/greeting animation, a trigger
        /// zone; talking to it (DialogueContent.AddMerchantDialogue) opens the shop.
        /// </summary>
        public static GameObject MerchantPrefab
        {
            get
            {
                // Build runs first so the item cache exists before the merchant and its dialogue
                // are made.
                Build();
                // The merchant is a GameObject, so Unity's overloaded == also counts a destroyed
                // prefab as null and it is then built again.
                if (merchantPrefab == null)
                {
                    merchantPrefab = CreateMerchant();
                    // The dialogue is attached only on creation, so a cached merchant never
                    // receives it twice.
                    DialogueContent.AddMerchantDialogue(merchantPrefab);
                }
                return merchantPrefab;
            }
        }

        /// <summary>Pick-ups that an ItemDropper drops and the player collects (CollectibleLoot): gold, aether crystals, lurker teeth.</summary>
        public static CollectibleLoot GoldLoot { get { Build(); return goldLoot; } }
        /// <summary>
        /// Same pattern as GoldLoot: Build, then the cached field.
        /// </summary>
        public static CollectibleLoot AetherCrystalLoot { get { Build(); return aetherCrystalLoot; } }
        public static CollectibleLoot LurkerToothLoot { get { Build(); return lurkerToothLoot; } }

        /// <summary>
        /// Each getter calls Build first, so it never returns a value from before the cache was
        /// filled.
        /// </summary>
        public static BlankMemento BlankMementoItem { get { Build(); return blankMemento; } }
        public static MonsterSoul MonsterSoulItem { get { Build(); return monsterSoul; } }
        public static ExpItem ExpItem { get { Build(); return expItem; } }

        /// <summary>The base (common) equipment; each links its rare and epic versions through Equipment.Upgrade.</summary>
        public static List<Equipment> Equipments { get { Build(); return new List<Equipment> { equipments[0], equipments[3] }; } }

        /// <summary>Every equipment prefab, all rarities.</summary>
        public static List<Equipment> AllEquipments { get { Build(); return new List<Equipment>(equipments); } }

        /// <summary>The capture action every run starts with (charges = blank mementos).</summary>
        public static ConsumableCaptureAction CaptureAction { get { Build(); return captureAction; } }

        /// <summary>The consumables found, bought and used in combat (not the capture action).</summary>
        public static List<Consumable> Consumables { get { Build(); return new List<Consumable>(consumables); } }

        /// <summary>The healing draught (heals an ally in combat, 2 charges, refilled at the start of each map).</summary>
        public static Consumable HealingDraught { get { Build(); return consumables[0]; } }

        /// <summary>The consumables the player starts a run with (PlayerController.StartingItems).</summary>
        public static List<GameObject> StartingItems { get { Build(); return new List<GameObject> { consumables[0].gameObject }; } }

        /// <summary>
        /// Copies of the affix lists; the PerkInfos values are the cached ones.
        /// </summary>
        public static List<PerkInfos> CommonAffixes { get { Build(); return new List<PerkInfos>(commonAffixes); } }
        public static List<PerkInfos> RareAffixes { get { Build(); return new List<PerkInfos>(rareAffixes); } }
        public static List<PerkInfos> CurseAffixes { get { Build(); return new List<PerkInfos>(curseAffixes); } }

        /// <summary>Two mementos per monster of CombatContent.AllMonsters, found in the Pilgrimage Path: the normal forms (same order as
        /// AllMonsters), then the shifted forms.</summary>
        public static List<MonsterMemento> Mementos { get { Build(); return new List<MonsterMemento>(mementos); } }

        /// <summary>All item prefabs with a Referenceable (items, their actions, affix perks, mementos; for the WorldData).</summary>
        public static List<GameObject> Referenceables { get { Build(); return new List<GameObject>(referenceables); } }

        /// <summary>
        /// Fills every cache field in one pass; the early return keeps later property reads from
        /// creating duplicates.
        /// </summary>
        private static void Build()
        {
            // blankMemento is a Unity component, so a destroyed one compares equal to null;
            // mementos is set last, so if a step throws partway, the next read rebuilds
            // everything.
            if (blankMemento != null && mementos != null)
                return;

            // Read once; its order decides the memento IDs and the order of the Mementos list.
            List<GameObject> monsters = CombatContent.AllMonsters;
            // Must be set before any Create helper runs, since CreateItem, CreateAction and
            // CreateAffix all add to it.
            referenceables = new List<GameObject>();
            // Everything below is created while the BuildingPrefabs scope is open; the using
            // statement closes it even if a step throws.
            using (EngineHost.BuildingPrefabs())
            {
                // Prices: blank memento 10, monster soul 10, Aether Essence 5.
                blankMemento = CreateItem<BlankMemento>(BlankMementoID, "Blank Memento", 10);
                blankMemento.InfoText = "A memento without a bond. Use it to capture a monster in combat.";
                monsterSoul = CreateItem<MonsterSoul>(MonsterSoulID, "Monster Soul", 10);
                expItem = CreateItem<ExpItem>(ExpItemID, "Aether Essence", 5);

                equipments = new List<Equipment>();
                // Each call adds three rarities; with a base of 2 the bonuses come out as 2, 4 and
                // 6.
                equipments.AddRange(CreateEquipmentLine(SwordCommonID, "Aether Blade", Equipment.EEquipmentType.Weapon, EStat.BaseDamageModifier, 2f));
                equipments.AddRange(CreateEquipmentLine(AmuletCommonID, "Warding Amulet", Equipment.EEquipmentType.Accessory, EStat.Defense, 2f));

                captureAction = CreateItem<ConsumableCaptureAction>(CaptureActionID, "Capture", 0);
                captureAction.Description = "Captures a staggered monster with a blank memento and gains its memento.";
                // CreateAction also adds the action's GameObject to referenceables, after the
                // capture item itself.
                captureAction.Action = CreateAction(CaptureActionActionID, "Capture", ETargetType.SingleEnemy);
                // Targets a single enemy, the same as the action's TargetType.
                captureAction.Action.AddComponent<ActionCaptureMemento>().Target = ETargetType.SingleEnemy;

                consumables = new List<Consumable>();
                // 12 gold, 2 BaseCharges, heals by 15.
                Consumable draught = CreateConsumable(HealingDraughtID, "Healing Draught", "Heals an ally by 15.", 12, 2, HealingDraughtActionID, ETargetType.SingleAlly);
                draught.Action.AddComponent<ActionHeal>().HealAmount = 15;
                // Must stay first: HealingDraught and StartingItems both read consumables[0].
                consumables.Add(draught);
                // 15 gold, 1 charge, 8 damage to every enemy.
                Consumable bomb = CreateConsumable(AetherBombID, "Aether Bomb", "Deals 8 damage to all enemies.", 15, 1, AetherBombActionID, ETargetType.AllEnemies);
                bomb.Action.AddComponent<ActionDamage>().Damage = 8;
                consumables.Add(bomb);

                commonAffixes = new List<PerkInfos>
                {
                    CreateAffix(SharpAffixID, "Sharp", "+1 Damage", EStat.BaseDamageModifier, 1f, false),
                    CreateAffix(SturdyAffixID, "Sturdy", "+1 Defense", EStat.Defense, 1f, false),
                    CreateAffix(VitalAffixID, "Vital", "+5 Max Health", EStat.MaxHealth, 5f, false),
                };
                // The only affix created with IsRare true.
                rareAffixes = new List<PerkInfos> { CreateAffix(MightyAffixID, "Mighty", "+3 Damage", EStat.BaseDamageModifier, 3f, true) };
                // The -1 reaches CreateAffix, which stores it as a Subtract modifier of 1.
                curseAffixes = new List<PerkInfos> { CreateAffix(FrailAffixID, "Frail", "-1 Defense", EStat.Defense, -1f, false) };

                // Built with CreateLoot rather than CreateItem, so they get no ID and are not
                // Referenceables; values 5, 10 and 1.
                goldLoot = CreateLoot("Gold", ECollectibleLoot.Gold, 5);
                aetherCrystalLoot = CreateLoot("AetherCrystal", ECollectibleLoot.Aether, 10);
                lurkerToothLoot = CreateLoot("LurkerTooth", ECollectibleLoot.LurkerTeeth, 1);

                mementos = new List<MonsterMemento>();
                // With 3 monsters the normal forms get IDs 8400 to 8402 at list indices 0 to 2,
                // and the second loop gives the shifted forms 8450 to 8452 at indices 3 to 5.
                // Normal IDs stay below FirstShiftedMementoID only while AllMonsters has at most
                // 50 entries.
                for (int i = 0; i < monsters.Count; i++)
                {
                    Monster monster = monsters[i].GetComponent<Monster>();
                    // Both forms of a monster share this name; only Shift and the ID tell them
                    // apart.
                    MonsterMemento memento = CreateItem<MonsterMemento>(FirstMementoID + i, "Memento of " + monster.Name, 0);
                    memento.Monster = monster;
                    memento.Shift = EMonsterShift.Normal;
                    memento.Area = EArea.PilgrimagePath;
                    mementos.Add(memento);
                }
                // Runs after the whole first loop, so the shifted memento of monster i sits at
                // index monsters.Count + i.
                for (int i = 0; i < monsters.Count; i++)
                {
                    Monster monster = monsters[i].GetComponent<Monster>();
                    MonsterMemento memento = CreateItem<MonsterMemento>(FirstShiftedMementoID + i, "Memento of " + monster.Name, 0);
                    memento.Monster = monster;
                    memento.Shift = EMonsterShift.Shifted;
                    memento.Area = EArea.PilgrimagePath;
                    mementos.Add(memento);
                }
            }
        }

        private static GameObject CreateMerchant()
        {
            // Made with EngineHost.CreatePrefab, unlike the items, and never added to
            // referenceables.
            GameObject prefab = EngineHost.CreatePrefab("Merchant");
            // A scope of its own, because this runs after Build has already closed its scope.
            using (EngineHost.BuildingPrefabs())
            {
                ExploreProps.Placement(prefab, 1, 1);
                // 48 by 48 trigger zone on the root.
                BoxCollider2D zone = prefab.AddComponent<BoxCollider2D>();
                zone.isTrigger = true;
                zone.size = new Vector2(48f, 48f);

                // The renderer and SpriteAnim sit on a child; merchant.Animator points at that
                // child's SpriteAnim.
                GameObject sprite = GameScenes.Child(prefab, "Sprite");
                sprite.AddComponent<SpriteRenderer>().sprite = BlankSprite();
                SpriteAnim animator = sprite.AddComponent<SpriteAnim>();

                MerchantInteractable merchant = prefab.AddComponent<MerchantInteractable>();
                merchant.Animator = animator;
                // Placeholder clips without sprites: a looping 1 second idle and a 0.5 second
                // greeting.
                merchant.MerchantIdle = new AnimationClip { name = "MerchantIdle", length = 1f, isLooping = true };
                merchant.MerchantStartInteraction = new AnimationClip { name = "MerchantStartInteraction", length = 0.5f };
                // Starts with an empty stock list.
                merchant.StockedItems = new List<ShopItem>();
                ExploreProps.GiveMaterials(prefab);
            }
            return prefab;
        }

        /// <summary>A pick-up: it flies out, waits, then follows the player and is collected (curves as the prefab's).</summary>
        private static CollectibleLoot CreateLoot(string name, ECollectibleLoot collectible, int value)
        {
            // A plain GameObject with no ID and no Referenceable entry.
            GameObject go = new GameObject("Loot_" + name);
            go.AddComponent<SpriteRenderer>().sprite = BlankSprite();
            CollectibleLoot loot = go.AddComponent<CollectibleLoot>();
            loot.Collectible = collectible;
            loot.CollectibleValue = value;
            // Horizontal movement runs linearly from 0 to 1 while vertical goes 0, then 1 at half
            // time, then back to 0, an arc; the follow curves use the same shapes.
            loot.DropHorizontalMovement = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            loot.DropVerticalMovement = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            loot.FollowHorizontalMovement = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            loot.FollowVerticalMovement = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
            // Empty arrays rather than null.
            loot.DropVFXPrefabs = new GameObject[0];
            loot.FollowingVFXPrefabs = new FollowTarget[0];
            return loot;
        }

        /// <summary>
        /// The item is created before its action, so in referenceables the consumable comes just
        /// before its Action_ object.
        /// </summary>
        private static Consumable CreateConsumable(int id, string name, string description, int price, int charges, int actionId, ETargetType target)
        {
            Consumable consumable = CreateItem<Consumable>(id, name, price);
            consumable.ConsumableType = EConsumableType.Consumable;
            consumable.Description = description;
            // Set by field name, so the string must match the field on Consumable.
            Serialized.Set(consumable, "BaseCharges", charges);
            consumable.Action = CreateAction(actionId, name, target);
            return consumable;
        }

        /// <summary>The combat action a consumable casts (the Aethermancer uses it; no aether cost).</summary>
        private static GameObject CreateAction(int id, string name, ETargetType target)
        {
            // Spaces are removed from the name: Healing Draught becomes Action_HealingDraught.
            GameObject go = new GameObject("Action_" + name.Replace(" ", ""));
            BaseAction action = go.AddComponent<BaseAction>();
            action.ID = id;
            action.Name = name;
            action.ActionType = EActionType.Consumable;
            action.AnimationType = EActionAnimationType.CastSpell;
            action.TargetType = target;
            action.Cost = new Aether();
            action.Icon = BlankSprite();
            action.ActionIconBig = BlankSprite();
            action.ActionIconSmall = BlankSprite();
            action.ActionIconCutSmall = BlankSprite();
            // Needs referenceables to exist, so it may be called only inside Build.
            referenceables.Add(go);
            return go;
        }

        /// <summary>An equipment affix: a perk prefab with a stat modifier, listed with multiplier 1.</summary>
        private static PerkInfos CreateAffix(int id, string name, string shortDescription, EStat stat, float value, bool isRare)
        {
            // Affix names have no spaces, so the name is used as is.
            GameObject go = new GameObject("Affix_" + name);
            Perk perk = go.AddComponent<Perk>();
            perk.ID = id;
            perk.Name = name;
            perk.ShortDescription = shortDescription;
            perk.Description = shortDescription;
            perk.Sidenote = "";
            perk.Icon = BlankSprite();
            perk.IsRare = isRare;
            PassiveStatModifier modifier = go.AddComponent<PassiveStatModifier>();
            modifier.Stat = stat;
            // Sign chooses the modify type and the magnitude is stored: -1 becomes Subtract 1, 3
            // becomes Add 3, and 0 counts as Add.
            modifier.ModifyType = value >= 0 ? PassiveStatModifier.EModifyType.Add : PassiveStatModifier.EModifyType.Subtract;
            modifier.Value = Mathf.Abs(value);
            modifier.Conditions = new List<SkillCondition>();
            modifier.AuraType = EAuraType.Self; // on its own monster only (not an aura)
            referenceables.Add(go);
            // The perk GameObject is wrapped in a PerkInfos with Multiplier 1.
            return new PerkInfos { Perk = go, Multiplier = 1f };
        }

        private static T CreateItem<T>(int id, string name, int price) where T : BaseItem
        {
            // Blank Memento becomes Item_BlankMemento; equipment renames its GameObject
            // afterwards.
            GameObject prefab = new GameObject("Item_" + name.Replace(" ", ""));
            T item = prefab.AddComponent<T>();
            // Registered before the fields are set; like CreateAction, it works only once Build
            // has created the list.
            referenceables.Add(prefab);
            item.ID = id;
            item.Name = name;
            item.Price = price;
            item.Icon = BlankSprite();
            item.ActionIconBig = BlankSprite();
            item.ActionIconSmall = BlankSprite();
            return item;
        }

        /// <summary>Common, rare and epic versions of one equipment; the stat bonus grows with the rarity. Prices as Equipment.OnValidate sets them.</summary>
        private static List<Equipment> CreateEquipmentLine(int firstId, string name, Equipment.EEquipmentType type, EStat stat, float value)
        {
            // Each line returns its three prefabs in rarity order.
            List<Equipment> line = new List<Equipment>();
            ERarity[] rarities = { ERarity.Common, ERarity.Rare, ERarity.Epic };
            // Prices of 5, 15 and 30 are passed to CreateItem, and AutomaticallySetPrice is then
            // switched on.
            int[] prices = { 5, 15, 30 };
            for (int i = 0; i < rarities.Length; i++)
            {
                Equipment equipment = CreateItem<Equipment>(firstId + i, name, prices[i]);
                // The enum value is appended, giving names such as Equipment_AetherBlade_Rare.
                equipment.gameObject.name = "Equipment_" + name.Replace(" ", "") + "_" + rarities[i];
                equipment.EquipmentType = type;
                equipment.EquipmentRarity = rarities[i];
                equipment.AutomaticallySetPrice = true;
                equipment.DescriptionOverride = "";

                PassiveStatModifier modifier = equipment.gameObject.AddComponent<PassiveStatModifier>();
                modifier.Stat = stat;
                modifier.ModifyType = PassiveStatModifier.EModifyType.Add;
                // The bonus is the base times the rarity step: base 2 gives 2 for common, 4 for
                // rare and 6 for epic.
                modifier.Value = value * (i + 1);
                modifier.Conditions = new List<SkillCondition>();
                modifier.AuraType = EAuraType.Self; // on its own monster only (not an aura)

                // Links each version to the next one, so common points to rare and rare to epic;
                // epic's Upgrade is never set here.
                if (i > 0)
                    line[i - 1].Upgrade = equipment;
                line.Add(equipment);
            }
            return line;
        }

        /// <summary>
        /// Each call makes a new 1 by 1 texture and sprite at 100 pixels per unit, so every item
        /// and action gets its own instance.
        /// </summary>
        private static Sprite BlankSprite()
        {
            return Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
        }
    }
}
