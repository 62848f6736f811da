using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Tilemaps;

namespace Host
{
    /// <summary>
    /// The exploration scene (TilemapScene): the LevelGenerator with its generation stages (props, stairs, tiler, colliders, chunks),
    /// the grid of tilemaps it paints, the height colliders it shapes, and the scene's exploration lighting, wind and prop visibility.
    /// </summary>
    public static class ExploreLevel
    {
        public static void CreateExplorationScene()
        {
            GameObject root = new GameObject("LevelGenerator");
            LevelGenerator generator = GameScenes.Add<LevelGenerator>(root);
            PropGenerator props = GameScenes.Add<PropGenerator>(root);
            StairPlacer stairs = GameScenes.Add<StairPlacer>(root);
            PositionDataTiler tiler = GameScenes.Add<PositionDataTiler>(root);
            GameScenes.Add<ColliderGenerator>(root);
            GameScenes.Add<HeightGeneration>(root);
            GameScenes.Add<BezierCurve>(root);
            ChunkGenerator chunks = GameScenes.Add<ChunkGenerator>(root);

            TilemapLevelBiome biome = ExploreBiome.PilgrimagePath;
            generator.PP = biome;
            generator.FF = ExploreBiome.ForbiddenFortress;
            generator.GD = biome;
            generator.Void = ScriptableObject.CreateInstance<TilemapLevelBiome>();
            generator.AreaSize = ExploreBiome.AreaSize;
            generator.ChunkGenerator = chunks;
            chunks.Generator = generator;
            tiler.Generator = generator;
            ExploreBiome.FillTiles(generator);
            generator.WalkableTile = ExploreBiome.WalkableTile;
            generator.NonwalkableTile = ExploreBiome.NonwalkableTile;
            generator.EncounterGroundTile = ExploreBiome.EncounterGroundTile;
            generator.MandatoryLootTile = ExploreBiome.MandatoryLootTile;
            generator.OptionalLootTile = ExploreBiome.OptionalLootTile;
            generator.HeightTile = ExploreBiome.HeightTile;
            generator.GrapplingHookTile = ExploreBiome.GrapplingHookTile;
            generator.ClusterTiles = new List<TileBase>();
            ExploreBiome.FillTiles(stairs);
            // the stair placer marks ground (0) and height (1) clusters with these
            stairs.clusterTiles = new List<Tile> { ExploreBiome.Blank("GroundCluster"), ExploreBiome.Blank("HeightCluster") };
            stairs.StairPrefabs = new List<GameObject>();
            stairs.GrapplingHookInteractible = ExploreProps.GrapplingHookPrefab();
            ExploreBiome.FillTiles(tiler);
            ExploreBiome.FillTiles(chunks);

            TilemapTier tier = ScriptableObject.CreateInstance<TilemapTier>();
            tier.name = "Tier1";
            tier.Tier = 1;
            tier.RegularEncounterCommonDropChance = tier.ChampionCommonDropChance = tier.OverworldCommonDropChance = 0.7f;
            tier.RegularEncounterRareDropChance = tier.ChampionRareDropChance = tier.OverworldRareDropChance = 0.25f;
            tier.RegularEncounterEpicDropChance = tier.ChampionEpicDropChance = tier.OverworldEpicDropChance = 0.05f;
            tier.ShiftingStoneCommonDropChance = tier.MerchantCommonDropChance = tier.KnightCommonDropChance = 0.7f;
            tier.ShiftingStoneRareDropChance = tier.MerchantRareDropChance = tier.KnightRareDropChance = 0.25f;
            tier.ShiftingStoneEpicDropChance = tier.MerchantEpicDropChance = tier.KnightEpicDropChance = 0.05f;
            generator.TierSettings = new List<TilemapTier> { tier };

            // The grid and the tilemaps the generator paints
            GameObject grid = GameScenes.Child(root, "Grid");
            GameScenes.Add<Grid>(grid);
            generator.GroundTilemap = TilemapLayer(grid, "Ground");
            generator.GroundShadowTilemap = TilemapLayer(grid, "GroundShadow");
            generator.HeightEdgeTilemap = TilemapLayer(grid, "HeightEdge");
            generator.HeightTerrainTilemap = TilemapLayer(grid, "HeightTerrain");
            generator.OuterWallEdgecaseTilemap = TilemapLayer(grid, "OuterWallEdgecase");
            generator.HeightFenceTilemap = TilemapLayer(grid, "HeightFence");
            generator.OuterWallMaskTilemap = TilemapLayer(grid, "OuterWallMask");
            generator.OuterWallTilemap = TilemapLayer(grid, "OuterWall");
            generator.OuterWallTerrainTilemap = TilemapLayer(grid, "OuterWallTerrain");
            generator.StairTilemap = TilemapLayer(grid, "Stairs");
            generator.Walls1Tilemap = TilemapLayer(grid, "Walls1");
            generator.Walls2Tilemap = TilemapLayer(grid, "Walls2");
            generator.Walls3Tilemap = TilemapLayer(grid, "Walls3");
            generator.Walls4Tilemap = TilemapLayer(grid, "Walls4");
            generator.CustomMapTilemap = TilemapLayer(grid, "CustomMap");
            generator.TilemapMasks = new List<Tilemap> { TilemapLayer(grid, "ShaderMask") };
            stairs.clusterMap = TilemapLayer(grid, "Clusters");
            chunks.tilemap = TilemapLayer(grid, "Chunks");

            // Where the generated props, sounds and particles are placed
            props.PrefabParentGO = GameScenes.Child(root, "Props");
            props.SoundSphereParentGO = GameScenes.Child(root, "SoundSpheres");
            props.AreaParticlePrefabParentGO = GameScenes.Child(root, "AreaParticles");
            generator.PrefabParentGO = props.PrefabParentGO;
            ExploreProps.Configure(props);

            // The colliders the ColliderGenerator shapes, switched by height
            GameObject colliders = new GameObject("HeightColliders");
            HeightColliderSwitch heightSwitch = GameScenes.Add<HeightColliderSwitch>(colliders);
            heightSwitch.HeightTopCollider = GameScenes.Add<PolygonCollider2D>(GameScenes.Child(colliders, "HeightTop"));
            heightSwitch.HeightTopCollider.enabled = false; // the player starts on the ground: the rims of the tops block only once it is up
            heightSwitch.HeightTopFenceCollider = GameScenes.Add<PolygonCollider2D>(GameScenes.Child(colliders, "HeightTopFence"));
            heightSwitch.HeightGroundCollider = GameScenes.Add<PolygonCollider2D>(GameScenes.Child(colliders, "HeightGround"));
            heightSwitch.InnerCollider = GameScenes.Add<PolygonCollider2D>(GameScenes.Child(colliders, "Inner"));
            heightSwitch.PropFenceCollider = GameScenes.Add<PolygonCollider2D>(GameScenes.Child(colliders, "PropFence"));
            heightSwitch.InnerTransitionCollider = GameScenes.Add<PolygonCollider2D>(GameScenes.Child(colliders, "InnerTransition"));
            // the player's height switches which of them block: the ground side of the heights or the rims of their tops
            heightSwitch.GroundCollider = heightSwitch.HeightGroundCollider;
            heightSwitch.HeightCollider = heightSwitch.HeightTopCollider;
            heightSwitch.BorderCollider = GameScenes.Add<EdgeCollider2D>(GameScenes.Child(colliders, "Border"));
            heightSwitch.BorderStartCollider = GameScenes.Add<EdgeCollider2D>(GameScenes.Child(colliders, "BorderStart"));
            heightSwitch.BorderColliderDuplicate = GameScenes.Add<EdgeCollider2D>(GameScenes.Child(colliders, "BorderDuplicate"));
            heightSwitch.BorderStartColliderDuplicate = GameScenes.Add<EdgeCollider2D>(GameScenes.Child(colliders, "BorderStartDuplicate"));

            // The scene's lighting, wind and prop culling
            GameObject lighting = new GameObject("ExplorationLighting");
            LightingController light = GameScenes.Add<LightingController>(lighting);
            Serialized.Set(light, "isExplorationLighting", true);
            Serialized.Set(light, "globalLight", GameScenes.Add<Light2D>(lighting));
            Serialized.Set(light, "fallbackSettings", new SunLightSettings(Color.white, 1f));
            FogController fog = GameScenes.Add<FogController>(new GameObject("Fog"));
            fog.PlayerFogRenderer = GameScenes.Add<SpriteRenderer>(GameScenes.Child(fog.gameObject, "PlayerFog"));
            fog.PlayerFogRenderer.sharedMaterial = new Material(Shader.Find("Custom/PlayerFog"));
            fog.TerrainFogRenderer = TilemapLayer(grid, "TerrainFog").GetComponent<TilemapRenderer>();
            GameScenes.Add<ConstantWindController>(new GameObject("Wind"));
            GameScenes.Add<PropVisibilityManager>(new GameObject("PropVisibilityManager"));
            GameScenes.Add<SoundSphereManager>(new GameObject("SoundSphereManager"));

            ExplorePlayer.CreateFollower();

            // The minimap of the generated level (its map and icons are drawn from the map data)
            Minimap minimap = UiPrefabBuilder.Build<Minimap>(null, "Minimap");
            Tile minimapTile = ExploreBiome.Blank("MinimapTile");
            minimapTile.sprite = UiPrefabBuilder.BlankSprite;
            Tile mapTile = ExploreBiome.Blank("MapTile");
            mapTile.sprite = UiPrefabBuilder.BlankSprite;
            minimap.MinimapTile = minimapTile;
            minimap.MapTile = mapTile;
            minimap.MinimapPOI = ExplorePlayer.Effect("MinimapPOI");
            // explored ground is drawn up to these intensities; the map is drawn two units a tile, its icons 14 units in front of it:
            // they show within about ten tiles of the player
            minimap.AccessibleColor = Color.white;
            minimap.BorderColor = new Color(0.5f, 0.5f, 0.5f);
            minimap.MapRenderer.transform.localScale = new Vector3(2f, 2f, 1f);
            minimap.IconMaxDistance = 24f;
        }

        /// <summary>
        /// The exploration scene with a premade map painted on the generator's custom map tilemap: a walkable square around the
        /// origin with a blocked rim three tiles thick.
        /// </summary>
        public static LevelGenerator CreatePremadeMapScene(int radius)
        {
            CreateExplorationScene();
            LevelGenerator generator = Object.FindObjectOfType<LevelGenerator>();
            generator.CustomLevelBiome = ExploreBiome.PilgrimagePath;
            generator.LevelBiome = ExploreBiome.PilgrimagePath; // no level is generated here: the scene's biome (its fights read it)
            for (int x = -radius; x <= radius; x++)
                for (int y = -radius; y <= radius; y++)
                    generator.CustomMapTilemap.SetTile(new Vector3Int(x, y, 0),
                        Mathf.Abs(x) >= radius - 2 || Mathf.Abs(y) >= radius - 2 ? ExploreBiome.NonwalkableTile : ExploreBiome.WalkableTile);
            return generator;
        }

        private static Tilemap TilemapLayer(GameObject grid, string name)
        {
            GameObject layer = GameScenes.Child(grid, name);
            Tilemap tilemap = GameScenes.Add<Tilemap>(layer);
            TilemapRenderer renderer = GameScenes.Add<TilemapRenderer>(layer);
            renderer.sharedMaterial = new Material(Shader.Find("Tilemap"));
            return tilemap;
        }
    }
}
