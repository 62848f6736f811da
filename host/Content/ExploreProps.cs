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
            GameObject sound = EngineHost.CreatePrefab("SoundSphere");
            GameScenes.Add<SoundSphere>(sound);
            props.SoundSphere = sound;
        }

        /// <summary>The tiles a placed prop takes (no terrain or level requirements).</summary>
        public static PlacementRequirement Placement(GameObject prefab, int width, int height)
        {
            PlacementRequirement requirement = GameScenes.Add<PlacementRequirement>(prefab);
            requirement.Width = width;
            requirement.Height = height;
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
            return monster;
        }
    }
}
