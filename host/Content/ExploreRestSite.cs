using System.Collections.Generic;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The Pilgrimage Path's rest site (reached through the exit of the area's last zone): the exploration scene's generator with a
    /// premade map painted on its custom map tilemap (a walkable square with a blocked rim three tiles thick), the rest site's merchant and monster
    /// shrine, and its portal that leads into the first zone of the next area.
    /// </summary>
    public static class ExploreRestSite
    {
        public const int MapRadius = 12;

        public static void CreateRestSiteScene()
        {
            ExploreLevel.CreatePremadeMapScene(MapRadius);

            // the rest site's props (they awake before the rest site's script generates its map and hands them to it)
            GameObject root = new GameObject("RestSite");
            MerchantInteractable merchant = Object.Instantiate(ItemContent.MerchantPrefab, new Vector3(-128f, 96f, 0f), Quaternion.identity, root.transform).GetComponent<MerchantInteractable>();
            MonsterShrineTrigger shrine = Object.Instantiate(ExploreProps.MonsterShrinePrefab(), new Vector3(128f, 96f, 0f), Quaternion.identity, root.transform).GetComponent<MonsterShrineTrigger>();
            ExitInteractable exit = Object.Instantiate(ExploreProps.ExitPrefab(), new Vector3(0f, 256f, 0f), Quaternion.identity, root.transform).GetComponent<ExitInteractable>();

            RestSiteScript restSite = GameScenes.Add<RestSiteScript>(GameScenes.Child(root, "RestSiteScript"));
            restSite.BiomeData = ExploreBiome.PilgrimagePath;
            restSite.MerchantInteractable = merchant;
            restSite.MonsterShrine = shrine;
            Serialized.Set(restSite, "ExitInteractables", new List<ExitInteractable> { exit });
            Serialized.Set(restSite, "environmentContainer", GameScenes.Child(root, "Environment").transform);

            // the player, kept from the ControllerScene, enters at the south of the rest site
            PlayerMovementController.Instance.transform.position = new Vector3(0f, -256f, 0f);
        }
    }
}
