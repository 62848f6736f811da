using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Host
{
    /// <summary>
    /// The tutorial scene (TutorialScene): the exploration scene's generator with a premade map painted on its custom map tilemap
    /// (a walkable square with a blocked rim three tiles thick), the intro cutscene, the tutorial's monster shrine, its monster groups (encounters per starter)
    /// and the portal at its end that leads into the run's first area.
    /// </summary>
    public static class ExploreTutorial
    {
        public const int MapRadius = 24;

        public static void CreateTutorialScene()
        {
            ExploreLevel.CreatePremadeMapScene(MapRadius);

            GameObject root = new GameObject("Tutorial");
            TutorialIntroScript intro = GameScenes.Add<TutorialIntroScript>(root);

            // The intro: pages of text, Confirm turns the page
            GameObject cutscene = GameScenes.Child(root, "IntroCutscene");
            IntroCutscene introCutscene = cutscene.AddComponent<IntroCutscene>();
            introCutscene.UiParent = GameScenes.Child(cutscene, "UI");
            introCutscene.Text = GameScenes.Add<TextMeshPro>(GameScenes.Child(introCutscene.UiParent, "Text"));
            introCutscene.Pages = new List<string> { "Long ago, the Aethermancers bound monsters to their souls.", "Your pilgrimage begins here." };
            intro.IntroCutscene = introCutscene;
            intro.PlayerSpawnPoint = GameScenes.Child(root, "PlayerSpawnPoint").transform;
            intro.PlayerSpawnPoint.position = new Vector3(0f, -160f, 0f);

            // The tutorial's shrine (where the run's start mementos are rolled)
            GameObject shrine = Object.Instantiate(ExploreProps.MonsterShrinePrefab(), new Vector3(-160f, 160f, 0f), Quaternion.identity);
            intro.MonsterShrine = shrine.GetComponent<MonsterShrineTrigger>();

            // Three monster groups, activated with the encounters of the chosen starter
            TutorialExplorationManager manager = GameScenes.Add<TutorialExplorationManager>(root);
            manager.MonsterGroups = new List<MonsterGroup>();
            GameObject groupPrefab = Object.FindObjectOfType<PropGenerator>().MonsterGroupPrefab;
            for (int i = 0; i < 3; i++)
            {
                GameObject group = Object.Instantiate(groupPrefab, new Vector3(-120f + 120f * i, 240f, 0f), Quaternion.identity);
                group.SetActive(false);
                manager.MonsterGroups.Add(group.GetComponent<MonsterGroup>());
            }
            GameObject firstDialogue = GameScenes.Child(root, "FirstDialogue");
            firstDialogue.transform.position = intro.PlayerSpawnPoint.position;
            DialogueContent.TutorialFirstDialogue(firstDialogue);
            firstDialogue.SetActive(false);
            Serialized.Set(manager, "firstDialogueInteractable", firstDialogue);
            Serialized.Set(manager, "tierSettings", Object.FindObjectOfType<LevelGenerator>().TierSettings[0]);
            manager.JotunnMonster = Starter("Jotunn");
            manager.NixeMonster = Starter("Nixe");
            manager.MinokawaMonster = Starter("Minokawa") ?? manager.JotunnMonster;
            List<GameObject> enemies = CombatContent.EnemyMonsters;
            manager.EncountersCherufe = Encounters(enemies);
            manager.EncountersJotunn = Encounters(enemies);
            manager.EncountersNixe = Encounters(enemies);
            manager.EncountersMinokawa = Encounters(enemies);

            // The portal at the tutorial's end: into the run's first area
            GameObject portal = GameScenes.Child(root, "RunPortal");
            portal.transform.position = new Vector3(0f, 320f, 0f);
            BoxCollider2D zone = GameScenes.Add<BoxCollider2D>(portal);
            zone.isTrigger = true;
            zone.size = new Vector2(64f, 64f);
            NextAreaInteractable next = GameScenes.Add<NextAreaInteractable>(portal);
            next.HeadlinerText = NextAreaInteractable.Headliner.RestSite;
            intro.BasicInteractables.Add(next);
        }

        private static Monster Starter(string name)
        {
            GameObject starter = CombatContent.PlayerMonsters.Find(m => m.GetComponent<Monster>().Name == name);
            return starter != null ? starter.GetComponent<Monster>() : null;
        }

        private static List<MonsterEncounter> Encounters(List<GameObject> enemies)
        {
            return new List<MonsterEncounter>
            {
                CombatContent.Encounter(enemies[0]),
                CombatContent.Encounter(enemies[1]),
                CombatContent.Encounter(enemies[2], enemies[0]),
            };
        }
    }
}
