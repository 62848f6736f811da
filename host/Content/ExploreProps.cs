using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Host
{
    /// <summary>
    /// The prefabs the PropGenerator places in a generated level, in their plainest working form: the monster group with its
    /// overworld monster (trigger that starts the fight when the player walks into it), area triggers, sound spheres, loot and the exit.
    /// </summary>
    public static class ExploreProps
    {
        /// <summary>Gives the PropGenerator of the exploration scene its prefabs.</summary>
        public static void Configure(PropGenerator props)
        {
            props.MonsterGroupPrefab = MonsterGroupPrefab();
            props.LastEncounterPrefab = AreaTrigger<LastEncounterInteractable>("LastEncounterTrigger");
            props.MonsterShrineReminderPrefab = AreaTrigger<MonsterShrineReminder>("MonsterShrineReminder");
            props.AreaEffectTrigger = AreaTrigger<AreaEffectTrigger>("AreaEffectTrigger");
            props.SoundSphere = AudioContent.SoundSpherePrefab();
            props.MerchantPrefab = ItemContent.MerchantPrefab;
            props.NPCWitchPrefab = DialogueContent.WitchPrefab;
            props.NPCKnightPrefab = DialogueContent.KnightPrefab;
            props.NPCCookPrefab = DialogueContent.CookPrefab;
            props.NPCEnvoyPrefab = DialogueContent.EnvoyPrefab;
            props.MonsterShrinePrefab = MonsterShrinePrefab();
            props.AetherCrystalPrefab = BreakablePrefab("AetherCrystal", BreakableInteraction.EBreakMode.Any, ItemContent.AetherCrystalLoot);
            props.GoldPrefab = BreakablePrefab("GoldPot", BreakableInteraction.EBreakMode.HasToDash, ItemContent.GoldLoot);
            props.AetherSpringPrefab = AetherSpringPrefab();
        }

        /// <summary>
        /// The boons an aether spring offers (ExplorationController.AvailableBoons): one tier-1 boon per element, each giving more gold
        /// (IDs 4900-4903, registered in the WorldData so a saved run finds them again).
        /// </summary>
        public static List<GameObject> Boons(WorldData worldData)
        {
            List<GameObject> boons = new List<GameObject>();
            EElement[] elements = { EElement.Fire, EElement.Water, EElement.Earth, EElement.Wind };
            for (int i = 0; i < elements.Length; i++)
            {
                GameObject prefab = EngineHost.CreatePrefab("Boon" + elements[i]);
                Boon boon = GameScenes.Add<Boon>(prefab);
                boon.ID = 4900 + i;
                boon.Name = elements[i] + " Boon";
                boon.Description = "Gain {0} additional gold from each chest.";
                boon.Tier = 1;
                boon.Element = elements[i];
                boon.Effect = Boon.BoonEffect.Gold;
                Serialized.Set(boon, "gainedValue", 5 * (i + 1));
                boons.Add(prefab);
            }
            worldData.Referenceables.AddRange(boons);
            worldData.Referenceables.AddRange(DialogueContent.AltarBoons);
            return boons;
        }

        /// <summary>The aether spring: Interact opens its menu of two boons (of two elements); the chosen one is activated for the run.</summary>
        public static GameObject AetherSpringPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("AetherSpring");
            Placement(prefab, 1, 1);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(prefab);
            zone.isTrigger = true;
            zone.size = new Vector2(48f, 48f);
            GameObject sprite = GameScenes.Child(prefab, "Sprite");
            GameScenes.Add<SpriteRenderer>(sprite).sprite = UiPrefabBuilder.BlankSprite;
            AetherSpringInteractable spring = GameScenes.Add<AetherSpringInteractable>(prefab);
            spring.Animator = GameScenes.Add<SpriteAnim>(sprite);
            GameScenes.Add<WwiseAnimationSFX>(sprite);
            spring.Idle = ExplorePlayer.Clip("SpringIdle", 1f, true);
            spring.Cancel = ExplorePlayer.Clip("SpringCancel", 0.5f);
            spring.SelectionStart = ExplorePlayer.Clip("SpringSelectionStart", 0.5f);
            spring.SelectionIdle = ExplorePlayer.Clip("SpringSelectionIdle", 1f, true);
            foreach (string element in new[] { "Earth", "Wind", "Fire", "Water" })
            {
                typeof(AetherSpringInteractable).GetField(element + "Activation").SetValue(spring, ExplorePlayer.Clip("Spring" + element + "Activation", 1f));
                typeof(AetherSpringInteractable).GetField(element + "Loop").SetValue(spring, ExplorePlayer.Clip("Spring" + element + "Loop", 1f, true));
            }
            spring.BurstParticles = new ParticleSystem[0];
            spring.ScreenShakeBurst = new Cinemachine.CinemachineImpulseDefinition();
            spring.BurstStrength = 1f;
            GiveMaterials(prefab);
            return prefab;
        }

        /// <summary>
        /// A breakable prop (crystal cluster, pot): breaking it (Interact, or dashing into it where it has to be dashed) drops its loot
        /// through its ItemDropper, wired in its OnBreak event as in the prefab.
        /// </summary>
        public static GameObject BreakablePrefab(string name, BreakableInteraction.EBreakMode mode, CollectibleLoot loot)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            Placement(prefab, 1, 1);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(prefab);
            zone.isTrigger = true;
            zone.size = new Vector2(32f, 32f);
            ItemDropper dropper = GameScenes.Add<ItemDropper>(prefab);
            dropper.ItemToDrop = loot;
            BreakableInteraction breakable = GameScenes.Add<BreakableInteraction>(prefab);
            breakable.BreakMode = mode;
            GameObject sprite = GameScenes.Child(prefab, "Sprite");
            GameScenes.Add<SpriteRenderer>(sprite).sprite = UiPrefabBuilder.BlankSprite;
            Serialized.Set(breakable, "ItemSpawnChance", 1f);
            Serialized.Set(breakable, "BreakableObject", sprite);
            GameObject particle = GameScenes.Child(prefab, "Destruction");
            particle.SetActive(false);
            Serialized.Set(breakable, "DestructionParticle", particle);
            UnityEngine.Events.UnityEvent call = new UnityEngine.Events.UnityEvent();
            UnityEngine.Events.UnityEventTools.AddPersistentListener(call, dropper.InstantiateLoot);
            Serialized.Set(breakable, "ItemDropperCall", call);
            GiveMaterials(prefab);
            return prefab;
        }

        /// <summary>The monster shrine: the altar the player walks up to (summon point) with its animated pieces; Interact opens the shrine menu.</summary>
        public static GameObject MonsterShrinePrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("MonsterShrine");
            Placement(prefab, 1, 1);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(prefab);
            zone.isTrigger = true;
            zone.size = new Vector2(64f, 64f);
            MonsterShrineManager manager = GameScenes.Add<MonsterShrineManager>(prefab);
            manager.AltarPieces = new List<MonsterShrineAnimator>();
            manager.CenterPieceLight = GameScenes.Add<Light2D>(GameScenes.Child(prefab, "CenterPieceLight"));
            manager.PostProcessingTween = ScriptableObject.CreateInstance<PostProcessingTweenData>(); // the rebirth's post-processing layer (no overrides)
            manager.PostProcessingTween.TweenCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            UiPrefabBuilder.Fill(manager);
            manager.CenterPiece.GetComponent<MonsterShrineAnimator>().Disperse = ExplorePlayer.Clip("ShrineDisperse", 0.5f); // the rebirth waits for it
            MonsterShrineTrigger trigger = GameScenes.Add<MonsterShrineTrigger>(prefab);
            GameObject summon = GameScenes.Child(prefab, "SummonPoint");
            summon.transform.localPosition = new Vector3(0f, -16f, 0f);
            Serialized.Set(trigger, "summonTransform", summon.transform);
            GiveMaterials(prefab);
            return prefab;
        }

        /// <summary>A chest with gold, an artifact (consumable), a blank memento or equipment in it: the player opens it with Interact.</summary>
        public static GameObject ChestPrefab(string name, int gold)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            Placement(prefab, 1, 1);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(prefab);
            zone.isTrigger = true;
            zone.size = new Vector2(48f, 48f);
            LootDropTable table = GameScenes.Add<LootDropTable>(prefab);
            table.CommonDrops = new List<LootDropTable.LootDropOption> { Drop(ERarity.Common, LootDropTable.Reward.Gold, gold),
                Drop(ERarity.Common, LootDropTable.Reward.Artifact, 1), Drop(ERarity.Common, LootDropTable.Reward.BlankMemento, 1) };
            table.RareDrops = new List<LootDropTable.LootDropOption> { Drop(ERarity.Rare, LootDropTable.Reward.Gold, gold * 2), Drop(ERarity.Rare, LootDropTable.Reward.Equipment, 1) };
            table.EpicDrops = new List<LootDropTable.LootDropOption> { Drop(ERarity.Epic, LootDropTable.Reward.Equipment, 1) };
            table.PityDrops = new List<LootDropTable.PityOption>();

            GameObject sprite = GameScenes.Child(prefab, "Sprite");
            ChestVisual visual = GameScenes.Add<ChestVisual>(sprite);
            visual.SpriteRenderer = GameScenes.Add<SpriteRenderer>(sprite);
            visual.SpriteRenderer.sprite = UiPrefabBuilder.BlankSprite;
            visual.Animator = GameScenes.Add<SpriteAnim>(sprite);
            visual.UnlockChestAnimation = ExplorePlayer.Clip("ChestUnlock", 0.5f);
            visual.LoopAnimation = ExplorePlayer.Clip("ChestLoop", 1f, true);
            visual.DissolveSprite = UiPrefabBuilder.BlankSprite;
            visual.AppearanceLightAnimations = new List<ChestVisual.LightAnimationData>();
            visual.DissolveLightAnimations = new List<ChestVisual.LightAnimationData>();
            visual.DissolveDuration = 0.5f;
            visual.DissolveCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

            ChestInteractible chest = GameScenes.Add<ChestInteractible>(prefab);
            chest.LootDropTable = table;
            chest.Visual = visual;
            GiveMaterials(prefab);
            return prefab;
        }

        private static LootDropTable.LootDropOption Drop(ERarity rarity, LootDropTable.Reward reward, int amount)
        {
            return new LootDropTable.LootDropOption
            {
                Rarity = rarity,
                LootRewards = new List<LootDropTable.LootReward> { new LootDropTable.LootReward { RewardType = reward, Amount = amount } },
            };
        }

        /// <summary>The portal at the end of a zone that leads to the next zone (or out of the area).</summary>
        public static GameObject ExitPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("ExitPortal");
            Placement(prefab, 1, 1);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(prefab);
            zone.isTrigger = true;
            zone.size = new Vector2(48f, 48f);
            GameObject icon = GameScenes.Child(prefab, "Icon");
            SpriteRenderer iconRenderer = GameScenes.Add<SpriteRenderer>(icon);
            ExitInteractable exit = GameScenes.Add<ExitInteractable>(prefab);
            exit.ActiveWhenInteractable = new GameObject[0];
            Serialized.Set(exit, "iconRenderer", iconRenderer);
            Serialized.Set(exit, "InteractText", "Enter Portal");
            foreach (string field in new[] { "noneIcon", "witchIcon", "knightIcon", "merchantIcon", "aetherSpringsIcon", "goldIcon", "aetherIcon", "mysteryNPCIcon", "cookIcon", "envoyIcon", "epicLootDropIcon" })
                Serialized.Set(exit, field, UiPrefabBuilder.BlankSprite);
            Serialized.Set(exit, "WwisePlayer", AudioContent.CreateSfxObject(prefab, "Play_SFX_exploration_portal").GetComponent<WwiseSFX>());
            GiveMaterials(prefab);
            return prefab;
        }

        /// <summary>A grappling hook on a height: Interact (from the ground within its reach) pulls the player up to it.</summary>
        public static GameObject GrapplingHookPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("GrapplingHook");
            Placement(prefab, 1, 1).PositionRequirements[0].FloorRequirement = PlacementRequirement.PositionRequirement.Height;
            CircleCollider2D reach = GameScenes.Add<CircleCollider2D>(prefab);
            reach.isTrigger = true;
            reach.radius = 128f;
            GameScenes.Add<SpriteRenderer>(GameScenes.Child(prefab, "Sprite")).sprite = UiPrefabBuilder.BlankSprite;
            GameObject indicator = GameScenes.Child(prefab, "InteractionIndicator");
            GrapplingHook hook = GameScenes.Add<GrapplingHook>(prefab);
            hook.CanBeInteractedWithThroughHeights = true;
            hook.InteractionIndicators = new[] { indicator };
            Serialized.Set(hook, "InteractionString", "Grapple");
            GiveMaterials(prefab);
            return prefab;
        }

        /// <summary>Renderers come with the default sprite material, as in Unity.</summary>
        public static void GiveMaterials(GameObject prefab)
        {
            foreach (SpriteRenderer renderer in prefab.GetComponentsInChildren<SpriteRenderer>(true))
            {
                if (renderer.sharedMaterial == null)
                    renderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            }
        }

        /// <summary>
        /// The tiles a placed prop takes: each stands on accessible ground (not on a height, not on water), off the path, on a tile
        /// no other prop has blocked, and blocks it for the props placed after it.
        /// </summary>
        public static PlacementRequirement Placement(GameObject prefab, int width, int height)
        {
            PlacementRequirement requirement = GameScenes.Add<PlacementRequirement>(prefab);
            requirement.Width = width;
            requirement.Height = height;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    requirement.PositionRequirements.Add(new PlacementRequirement.PositionInfo(new Vector3Int(x, y, 0), requirement)
                    {
                        FloorRequirement = PlacementRequirement.PositionRequirement.Ground,
                        BlockGround = true,
                        CheckBlockGround = true,
                    });
                }
            }
            return requirement;
        }

        /// <summary>A trigger zone across an area connection (the generator sizes its box).</summary>
        private static GameObject AreaTrigger<T>(string name) where T : Component
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            BoxCollider2D box = GameScenes.Add<BoxCollider2D>(prefab);
            box.isTrigger = true;
            GameScenes.Add<T>(prefab);
            return prefab;
        }

        /// <summary>
        /// A monster group: the group (roaming anchor, encounter data) with a parent for its overworld monsters, the overworld monster
        /// template (sprite, body, sneak meter, level text, the trigger that engages the player) and the minimap icon.
        /// </summary>
        private static GameObject MonsterGroupPrefab()
        {
            GameObject prefab = EngineHost.CreatePrefab("MonsterGroup");
            MonsterGroup group = GameScenes.Add<MonsterGroup>(prefab);
            Placement(prefab, 1, 1);
            group.MonsterParent = GameScenes.Child(prefab, "Monsters");
            group.Interactables = new List<GameObject>();
            GameObject icon = GameScenes.Child(prefab, "MinimapIcon");
            MinimapDecorIcon decorIcon = GameScenes.Add<MinimapDecorIcon>(icon);
            foreach (string field in new[] { "MinimapIcon", "MapIcon", "MinimapIconUpdated", "MapIconUpdated" })
                Serialized.Set(decorIcon, field, UiPrefabBuilder.BlankSprite);

            group.OverworldMonster = OverworldMonsterPrefab<OverworldMonster>("OverworldMonster");
            group.OverworldMonsterShambler = OverworldMonsterPrefab<OverworldMonsterShambler>("OverworldMonsterShambler");
            group.OverworldMonsterDjinn = OverworldMonsterPrefab<OverworldMonsterDjinn>("OverworldMonsterDjinn");
            GiveMaterials(prefab);
            return prefab;
        }

        private static T OverworldMonsterPrefab<T>(string name) where T : OverworldMonster
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            Rigidbody2D body = GameScenes.Add<Rigidbody2D>(prefab);
            body.bodyType = RigidbodyType2D.Dynamic;
            T monster = GameScenes.Add<T>(prefab);
            monster.Rigidbody = body;
            monster.MonsterCollider = GameScenes.Add<CircleCollider2D>(prefab);
            monster.MonsterCollider.radius = 8f;
            GameScenes.Add<WeightedNavigation>(prefab);

            GameObject pivot = GameScenes.Child(prefab, "Pivot");
            monster.PivotGO = pivot;
            GameObject sprite = GameScenes.Child(pivot, "Sprite");
            SpriteRenderer renderer = GameScenes.Add<SpriteRenderer>(sprite);
            renderer.sprite = UiPrefabBuilder.BlankSprite;
            Serialized.Set(monster, "monsterRenderer", renderer);
            monster.Animator = GameScenes.Add<SpriteAnim>(sprite);

            // The zone in which the player engages the group: walking into it starts the fight
            GameObject trigger = GameScenes.Child(prefab, "EngageTrigger");
            monster.InteractCollider = GameScenes.Add<CircleCollider2D>(trigger);
            monster.InteractCollider.isTrigger = true;
            monster.InteractCollider.radius = 16f;
            monster.MonsterGroupTrigger = GameScenes.Add<MonsterGroupTrigger>(trigger);
            monster.MonsterGroupTrigger.Monster = monster;
            monster.MonsterGroupTrigger.StartAutomatically = true;

            monster.MonsterShadow = GameScenes.Add<Light2D>(GameScenes.Child(prefab, "Shadow"));
            monster.MonsterWindSource = GameScenes.Add<WindSource>(GameScenes.Child(prefab, "WindSource"));
            monster.Sneakmeter = GameScenes.Child(prefab, "Sneakmeter");
            monster.SneakmeterFill = GameScenes.Add<SpriteRenderer>(GameScenes.Child(monster.Sneakmeter, "Fill"));
            monster.SneakmeterBG = GameScenes.Add<SpriteRenderer>(GameScenes.Child(monster.Sneakmeter, "Background"));
            monster.LevelText = GameScenes.Add<TextMeshPro>(GameScenes.Child(prefab, "LevelText"));
            UiPrefabBuilder.Fill(monster);
            GiveMaterials(prefab);
            return monster;
        }
    }
}
