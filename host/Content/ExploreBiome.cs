using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Host
{
    /// <summary>
    /// The biomes of the run's two areas (Pilgrimage Path, then Forbidden Fortress), each in its plainest working form: blank tiles, one meadow subbiome (grass, a path) with a forest around it,
    /// area layout prefabs for each connection shape (25x25 walkable tiles with a blocked rim opened towards each connection),
    /// the map bubbles of the zones and the monster encounters from combat's monsters.
    /// </summary>
    public static class ExploreBiome
    {
        public const int AreaSize = 25;

        private static TilemapLevelBiome biome, fortress;

        /// <summary>The generator's marker tiles (layout prefabs are painted with them).</summary>
        public static Tile WalkableTile, NonwalkableTile, EncounterGroundTile, MandatoryLootTile, OptionalLootTile, HeightTile, GrapplingHookTile;

        /// <summary>Forgets the content of an earlier boot.</summary>
        public static void Reset()
        {
            biome = fortress = null;
            WalkableTile = null;
        }

        public static TilemapLevelBiome PilgrimagePath
        {
            get
            {
                if (biome == null)
                    biome = Build("PilgrimagePath", "Pilgrimage Path", 1);
                return biome;
            }
        }

        /// <summary>The second area of a run, reached through the rest site after the Pilgrimage Path.</summary>
        public static TilemapLevelBiome ForbiddenFortress
        {
            get
            {
                if (fortress == null)
                    fortress = Build("ForbiddenFortress", "Forbidden Fortress", 2);
                return fortress;
            }
        }

        /// <summary>A blank tile (no sprite).</summary>
        public static Tile Blank(string name)
        {
            Tile tile = ScriptableObject.CreateInstance<Tile>();
            tile.name = name;
            return tile;
        }

        /// <summary>Gives every unset tile field of the object its own blank tile named after the field.</summary>
        public static void FillTiles(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (typeof(TileBase).IsAssignableFrom(field.FieldType) && field.GetValue(target) as Object == null)
                    field.SetValue(target, Blank(field.Name));
            }
        }

        private static TilemapTerrain Terrain(string name, TileTerrainType type)
        {
            TilemapTerrain terrain = ScriptableObject.CreateInstance<TilemapTerrain>();
            terrain.name = name;
            terrain.Name = name;
            terrain.Type = type;
            terrain.FlatTerrain = Blank(name + "Flat");
            terrain.Wall = ScriptableObject.CreateInstance<TilemapWall>();
            terrain.Wall.name = name + "Wall";
            terrain.Wall.Name = name + "Wall";
            FillTiles(terrain.Wall);
            return terrain;
        }

        private static TilemapLevelBiome Build(string name, string displayName, int levelID)
        {
            if (WalkableTile == null)
            {
                WalkableTile = Blank("WalkableTile");
                NonwalkableTile = Blank("NonwalkableTile");
                EncounterGroundTile = Blank("EncounterGroundTile");
                MandatoryLootTile = Blank("MandatoryLootTile");
                OptionalLootTile = Blank("OptionalLootTile");
                HeightTile = Blank("HeightTile");
                GrapplingHookTile = Blank("GrapplingHookTile");
            }

            TilemapTerrain grass = Terrain("Grass", TileTerrainType.Grass);
            TilemapTerrain path = Terrain("Path", TileTerrainType.Path);
            TilemapTerrain stone = Terrain("Stone", TileTerrainType.Stone);

            TilemapSubbiome meadow = ScriptableObject.CreateInstance<TilemapSubbiome>();
            meadow.name = meadow.Name = "Meadow";
            meadow.Terrain = new List<TilemapTerrain> { grass };
            meadow.Path = path;
            meadow.CanHaveHeights = false;

            TilemapSubbiome forest = ScriptableObject.CreateInstance<TilemapSubbiome>();
            forest.name = forest.Name = "Forest";
            forest.IsInaccessible = true;
            forest.Terrain = new List<TilemapTerrain> { stone };
            forest.Path = stone;

            TilemapLevelBiome levelBiome = ScriptableObject.CreateInstance<TilemapLevelBiome>();
            levelBiome.name = name;
            levelBiome.Name = displayName;
            levelBiome.LevelID = levelID;
            levelBiome.Tier = 1;
            levelBiome.ZoneCount = 2;
            levelBiome.Terrains = new List<TilemapTerrain> { grass, path, stone };
            levelBiome.InaccessibleDefaultSubbiome = forest;
            levelBiome.WaterTile = Blank("WaterTile");
            levelBiome.FenceTile = Blank("FenceTile");
            levelBiome.BehindWallTile = Blank("BehindWallTile");
            levelBiome.GroundTilemapWater = ScriptableObject.CreateInstance<WaterShaderSettings>();
            levelBiome.FenceTilemapWater = ScriptableObject.CreateInstance<WaterShaderSettings>();
            levelBiome.PostProcessingProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.VolumeProfile>();
            levelBiome.VignetteSettingsExploration = ScriptableObject.CreateInstance<CustomVignetteSettings>();
            levelBiome.VignetteSettingsCombat = ScriptableObject.CreateInstance<CustomVignetteSettings>();
            levelBiome.GodRaySettingsExploration = ScriptableObject.CreateInstance<GodRaySettings>();
            levelBiome.GodRaySettingsCombat = ScriptableObject.CreateInstance<GodRaySettings>();
            levelBiome.ChampionMonsters = new List<GameObject>();
            levelBiome.ChampionRarity = new List<float>();
            levelBiome.SmallEventProps = new List<GameObject>();
            // the small events of a run (each at most once a run): the cleansing spring, the pentagram of rebirth and the Lurker's riddle
            levelBiome.SmallEventOptions = new List<TilemapLevelBiome.SmallEventOption>
            {
                new TilemapLevelBiome.SmallEventOption { Prop = DialogueContent.SpringPrefab, Weight = 1, Limit = 1 },
                new TilemapLevelBiome.SmallEventOption { Prop = DialogueContent.PentagramPrefab, Weight = 1, Limit = 1 },
                new TilemapLevelBiome.SmallEventOption { Prop = DialogueContent.LurkerPrefab, Weight = 1, Limit = 1 },
                new TilemapLevelBiome.SmallEventOption { Prop = DialogueContent.BoonAltarPrefab, Weight = 1, Limit = 1 },
            };

            MonsterEncounterSet encounters = ScriptableObject.CreateInstance<MonsterEncounterSet>();
            encounters.name = name + "Encounters";
            encounters.EnemyLevel = 1;
            List<GameObject> enemies = CombatContent.EnemyMonsters;
            foreach (GameObject monster in CombatContent.AllMonsters)
                GiveOverworldBehaviour(monster);
            encounters.MonsterEncounters = new List<MonsterEncounter>
            {
                CombatContent.Encounter(enemies[0], enemies[1]),
                CombatContent.Encounter(enemies[1], enemies[2]),
                CombatContent.Encounter(enemies[2], enemies[0]),
                CombatContent.Encounter(CombatContent.Ambusher, enemies[1]),
            };
            // the last one lies in wait: its ambusher alone shows, beside the loot it guards (at most one a zone)
            encounters.MonsterEncounters[3].EncounterType = MonsterEncounter.EEncounterType.Ambush;
            levelBiome.MonsterEncounters = encounters.MonsterEncounters;

            List<GameObject> layoutO = new List<GameObject> { Layout("O", "N") };
            List<GameObject> layoutI = new List<GameObject> { Layout("I", "NS") };
            List<GameObject> layoutL = new List<GameObject> { Layout("L", "NE") };
            List<GameObject> layoutT = new List<GameObject> { Layout("T", "NES") };
            List<GameObject> layoutX = new List<GameObject> { Layout("X", "NESW") };

            GameObject chest = ExploreProps.ChestPrefab("Chest", 25);
            GameObject exit = ExploreProps.ExitPrefab();

            levelBiome.MapBubbles = new List<MapBubble>();
            for (int section = 0; section < levelBiome.ZoneCount; section++)
            {
                MapBubble bubble = ScriptableObject.CreateInstance<MapBubble>();
                bubble.name = name + "_Zone" + (section + 1);
                bubble.MapBubbleID = section;
                bubble.BubbleSection = (MapBubble.MapBubbleSection)section;
                bubble.PathLength = 7;
                bubble.EncounterCount = 3;
                bubble.MonsterEncounterSet = encounters;
                bubble.HeightChance = 0f;
                bubble.Customization = section % 2 == 0 ? EPortalCustomization.Witch : EPortalCustomization.Knight;
                bubble.PrefabO = layoutO;
                bubble.PrefabI = layoutI;
                bubble.PrefabL = layoutL;
                bubble.PrefabT = layoutT;
                bubble.PrefabX = layoutX;
                // the first zone has a merchant, the second the run's NPC event (one of the four NPCs)
                // and the first zone's entry area the monster shrine; each zone has an area with an aether crystal and a gold pot to break
                bubble.AreaPurposesToSpawn = new List<AreaPurposeSettings>
                {
                    new AreaPurposeSettings
                    {
                        Placement = AreaPurposeSettings.RoomType.Default,
                        Purposes = new List<TilemapArea.TilemapAreaPurpose> { section == 0 ? TilemapArea.TilemapAreaPurpose.Merchant : TilemapArea.TilemapAreaPurpose.NPCEvent },
                    },
                    new AreaPurposeSettings { Placement = AreaPurposeSettings.RoomType.Default, Purposes = new List<TilemapArea.TilemapAreaPurpose> { TilemapArea.TilemapAreaPurpose.AetherCrystal, TilemapArea.TilemapAreaPurpose.Gold } },
                };
                // the second zone has an aether spring
                if (section == 1)
                    bubble.AreaPurposesToSpawn.Add(new AreaPurposeSettings { Placement = AreaPurposeSettings.RoomType.Default, Purposes = new List<TilemapArea.TilemapAreaPurpose> { TilemapArea.TilemapAreaPurpose.AetherSpring } });
                // the first zone has a secret room (a premade area, found by the follower monster)
                if (section == 0)
                {
                    bubble.AreaPurposesToSpawn.Insert(0, new AreaPurposeSettings { Placement = AreaPurposeSettings.RoomType.Default, Purposes = new List<TilemapArea.TilemapAreaPurpose> { TilemapArea.TilemapAreaPurpose.Secret } });
                    ExploreSecretRoom.AddTo(bubble, meadow, Layout);
                }
                if (section == 0)
                    bubble.AreaPurposesToSpawn.Add(new AreaPurposeSettings { Placement = AreaPurposeSettings.RoomType.Entry, Purposes = new List<TilemapArea.TilemapAreaPurpose> { TilemapArea.TilemapAreaPurpose.MonsterShrine } });
                // small events (spring, pentagram, Lurker), each in an area of its own: two in the first zone, one in the second
                for (int i = 0; i < (section == 0 ? 2 : 1); i++)
                    bubble.AreaPurposesToSpawn.Add(new AreaPurposeSettings { Placement = AreaPurposeSettings.RoomType.Default, Purposes = new List<TilemapArea.TilemapAreaPurpose> { TilemapArea.TilemapAreaPurpose.SmallEvent } });
                bubble.MandatoryLoot = new List<MapBubble.LootStashOption> { new MapBubble.LootStashOption { Loot = chest } };
                bubble.OptionalLoot = new List<MapBubble.LootStashOption> { new MapBubble.LootStashOption { Loot = chest } };
                bubble.OptionalLootCount = 1;
                bubble.ExitPrefabs = new List<GameObject> { exit };
                // two portals, each to a zone of the next section; in the last zone the second leads out of the area
                bubble.ExitPrefabAmount = new List<int> { 2 };
                bubble.AllBiomes = new List<TilemapSubbiome> { meadow };
                bubble.EntryBiomes = new List<TilemapSubbiome> { meadow };
                bubble.ExitBiomes = new List<TilemapSubbiome> { meadow };
                bubble.PathBiomes = new List<TilemapSubbiome> { meadow };
                bubble.LoopBiomes = new List<TilemapSubbiome> { meadow };
                bubble.BranchBiomes = new List<TilemapSubbiome> { meadow };
                levelBiome.MapBubbles.Add(bubble);
            }
            return levelBiome;
        }

        /// <summary>How a monster roams the overworld (part of its prefab; added where combat's prefab has none).</summary>
        public static void GiveOverworldBehaviour(GameObject monster)
        {
            if (monster.GetComponent<OverworldMonsterBehaviour>() != null)
                return;
            OverworldMonsterBehaviour behaviour = monster.AddComponent<OverworldMonsterBehaviour>();
            behaviour.OverWorldBehaviour = EOverWorldBehaviour.Summoner;
        }

        /// <summary>
        /// An area layout prefab: walkable tiles with a blocked rim of one tile, opened (5 tiles wide) in the middle of each connected side.
        /// </summary>
        private static GameObject Layout(string shape, string connections)
        {
            GameObject prefab = EngineHost.CreatePrefab("Layout" + shape);
            GameScenes.Add<Grid>(prefab);
            Tilemap tilemap = GameScenes.Add<Tilemap>(prefab);
            for (int x = 0; x < AreaSize; x++)
            {
                for (int y = 0; y < AreaSize; y++)
                {
                    bool rim = x == 0 || y == 0 || x == AreaSize - 1 || y == AreaSize - 1;
                    bool opening = Mathf.Abs(x - AreaSize / 2) <= 2 && (y == AreaSize - 1 && connections.Contains("N") || y == 0 && connections.Contains("S"))
                        || Mathf.Abs(y - AreaSize / 2) <= 2 && (x == AreaSize - 1 && connections.Contains("E") || x == 0 && connections.Contains("W"));
                    tilemap.SetTile(new Vector3Int(x, y, 0), rim && !opening ? NonwalkableTile : WalkableTile);
                }
            }

            TilemapConnection connection = GameScenes.Add<TilemapConnection>(prefab);
            Serialized.Set(connection, "HasNorthConnection", connections.Contains("N"));
            Serialized.Set(connection, "HasEastConnection", connections.Contains("E"));
            Serialized.Set(connection, "HasSouthConnection", connections.Contains("S"));
            Serialized.Set(connection, "HasWestConnection", connections.Contains("W"));
            int middle = AreaSize / 2;
            for (int i = 0; i <= middle; i++)
            {
                // the path runs from each connection straight to the middle of the area
                connection.NorthPathPositions.Add(new Vector3Int(middle, AreaSize - 1 - i, 0));
                connection.EastPathPositions.Add(new Vector3Int(AreaSize - 1 - i, middle, 0));
                connection.SouthPathPositions.Add(new Vector3Int(middle, i, 0));
                connection.WestPathPositions.Add(new Vector3Int(i, middle, 0));
            }

            // Every height variant is the same tilemap (no height reaches a connection, so any neighbours fit): it marks the plateau, where monsters (layer 0) and loot (layer 1) go
            GameObject heights = GameScenes.Child(prefab, "Heights");
            Tilemap heightTilemap = GameScenes.Add<Tilemap>(heights);
            for (int x = 4; x <= 8; x++)
                for (int y = 15; y <= 19; y++)
                    heightTilemap.SetTile(new Vector3Int(x, y, 0), EncounterGroundTile);
            // a raised plateau (6x6) in the north-east quarter, off the paths, the monsters and the loot (not in premade rooms)
            if (!shape.StartsWith("Secret"))
                for (int x = 16; x <= 21; x++)
                    for (int y = 15; y <= 20; y++)
                        heightTilemap.SetTile(new Vector3Int(x, y, 0), HeightTile);
            // a grappling hook on the plateau, one tile in from its southern rim, pulls the player up from the ground
            if (!shape.StartsWith("Secret"))
                heightTilemap.SetTile(new Vector3Int(18, 16, 0), GrapplingHookTile);
            heightTilemap.SetTile(new Vector3Int(18, 6, 1), MandatoryLootTile);
            heightTilemap.SetTile(new Vector3Int(6, 6, 1), OptionalLootTile);
            TilemapHeightData heightData = GameScenes.Add<TilemapHeightData>(heights);
            foreach (FieldInfo field in typeof(TilemapHeightData).GetFields())
            {
                if (field.FieldType == typeof(TilemapHeightData.HeightData))
                    ((TilemapHeightData.HeightData)field.GetValue(heightData)).Tilemap = heightTilemap;
            }
            connection.TilemapHeightData = heightData;
            return prefab;
        }
    }
}
