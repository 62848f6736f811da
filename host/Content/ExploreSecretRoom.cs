/*
 * Builds a secret-room premade layout for each of the 15 non-empty combinations of north, east,
 * south and west connections, and sorts each one into the bubble's list for its shape. One props
 * prefab is built once and set as the parent prefab of every layout. Premade turns a
 * caller-supplied layout prefab into a PremadeArea with the Secret purpose, and the upper half of
 * its interior is marked as the secret region. Props places the SecretRoomInteractable, a visible
 * decoy group and an inactive content group.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Host
{
    /// <summary>
    /// The secret room in its plainest working form: premade area layouts (one for each connection set, so any area can take it)
    /// with the Secret purpose. Their props: the SecretRoomInteractable (found by the follower monster), decoy props shown until
    /// it is found and content props (inactive in the prefab) shown after.
    /// </summary>
    public static class ExploreSecretRoom
    {
        /// <summary>Gives the bubble its premade secret room layouts, built from the biome's layout prefab of the same connections.</summary>
        public static void AddTo(MapBubble bubble, TilemapSubbiome subbiome, System.Func<string, string, GameObject> layout)
        {
            // Built once before the loop, so all 15 layouts point at the same props prefab.
            GameObject props = Props();
            string sides = "NESW";
            // Bit 0 is N, bit 1 is E, bit 2 is S and bit 3 is W. Starting at 1 skips the layout
            // with no connections. For example, mask 5 (0101) sets bits 0 and 2, which gives "NS".
            for (int mask = 1; mask < 16; mask++)
            {
                string connections = "";
                for (int i = 0; i < 4; i++)
                    if ((mask & (1 << i)) != 0)
                        connections += sides[i];
                // The callback receives a name such as "SecretNS" plus the connection letters, and
                // must return a prefab that carries a TilemapConnection, because Premade reads it.
                GameObject prefab = layout("Secret" + connections, connections);
                PremadeArea premade = Premade(prefab, connections, subbiome, props);
                switch (premade.DetermineShapeType())
                {
                    case TilemapArea.ShapeType.O: bubble.PremadePrefabO.Add(prefab); break;
                    case TilemapArea.ShapeType.I: bubble.PremadePrefabI.Add(prefab); break;
                    case TilemapArea.ShapeType.L: bubble.PremadePrefabL.Add(prefab); break;
                    case TilemapArea.ShapeType.T: bubble.PremadePrefabT.Add(prefab); break;
                    // Any shape not matched by the earlier cases goes to the X list.
                    default: bubble.PremadePrefabX.Add(prefab); break;
                }
            }
        }

        private static PremadeArea Premade(GameObject prefab, string connections, TilemapSubbiome subbiome, GameObject props)
        {
            // The layout's TilemapConnection supplies the height tilemap and the path positions
            // for each side.
            TilemapConnection connection = prefab.GetComponent<TilemapConnection>();
            PremadeArea premade = GameScenes.Add<PremadeArea>(prefab);
            premade.TerrainTilemap = EmptyTilemap(prefab, "Terrain");
            premade.PropBlockedTilemap = EmptyTilemap(prefab, "PropBlocked");
            premade.ShadowFillTilemap = EmptyTilemap(prefab, "ShadowFill");
            premade.Walls1Tilemap = EmptyTilemap(prefab, "Walls1");
            premade.Walls2Tilemap = EmptyTilemap(prefab, "Walls2");
            premade.HeightEdgeTilemap = EmptyTilemap(prefab, "HeightEdge");
            premade.HeightTerrainTilemap = EmptyTilemap(prefab, "HeightTerrain");
            // the secret part of the room: the area's upper half
            premade.SecretRoomAreaTilemap = EmptyTilemap(prefab, "SecretRoomArea");
            // The border row and column on every side are skipped. With an AreaSize of 20, x runs
            // from 1 to 18 and y from 11 to 18.
            for (int x = 1; x < ExploreBiome.AreaSize - 1; x++)
                for (int y = ExploreBiome.AreaSize / 2 + 1; y < ExploreBiome.AreaSize - 1; y++)
                    premade.SecretRoomAreaTilemap.SetTile(new Vector3Int(x, y, 0), ExploreBiome.WalkableTile);
            premade.HeightData = new TilemapHeightData.HeightData { Tilemap = connection.TilemapHeightData.GetComponent<Tilemap>() };
            premade.AssignedSubbiome = subbiome;
            premade.ParentPrefab = props;
            // Path positions are copied into new lists only for the sides in the connection
            // string. Every other side gets an empty list, matching the false connection flag set
            // below.
            premade.NorthPathPositions = connections.Contains("N") ? new List<Vector3Int>(connection.NorthPathPositions) : new List<Vector3Int>();
            premade.EastPathPositions = connections.Contains("E") ? new List<Vector3Int>(connection.EastPathPositions) : new List<Vector3Int>();
            premade.SouthPathPositions = connections.Contains("S") ? new List<Vector3Int>(connection.SouthPathPositions) : new List<Vector3Int>();
            premade.WestPathPositions = connections.Contains("W") ? new List<Vector3Int>(connection.WestPathPositions) : new List<Vector3Int>();
            Serialized.Set(premade, "northConnection", connections.Contains("N"));
            Serialized.Set(premade, "eastConnection", connections.Contains("E"));
            Serialized.Set(premade, "southConnection", connections.Contains("S"));
            Serialized.Set(premade, "westConnection", connections.Contains("W"));
            // There is one purpose list with a single option, so the generator can use these
            // layouts only where it wants a Secret area.
            PremadeArea.PurposeList purposes = new PremadeArea.PurposeList();
            purposes.PurposeOptions.Add(new PremadeArea.PurposeOption { Purpose = TilemapArea.TilemapAreaPurpose.Secret });
            premade.Purposes = new List<PremadeArea.PurposeList> { purposes };
            return premade;
        }

        private static Tilemap EmptyTilemap(GameObject prefab, string name)
        {
            return GameScenes.Add<Tilemap>(GameScenes.Child(prefab, name));
        }

        /// <summary>The room's props (positions in world units from the area's corner; a tile is 32).</summary>
        private static GameObject Props()
        {
            GameObject parent = EngineHost.CreatePrefab("SecretRoomProps");
            float tile = 32f;

            GameObject room = GameScenes.Child(parent, "SecretRoom");
            // At 32 units per tile, the room sits at (384, 512), and its trigger radius of two
            // tiles is 64 units.
            room.transform.localPosition = new Vector3(12 * tile, 16 * tile, 0f);
            CircleCollider2D zone = GameScenes.Add<CircleCollider2D>(room);
            zone.isTrigger = true;
            zone.radius = 2 * tile;
            GameObject decoyCollider = GameScenes.Child(room, "DecoyCollider");
            // This is the only collider here that is not a trigger, and it is handed to the
            // SecretRoomInteractable as its decoy collider.
            BoxCollider2D wall = GameScenes.Add<BoxCollider2D>(decoyCollider);
            wall.size = new Vector2(tile, tile);
            GameObject notification = GameScenes.Child(room, "Notification");
            SecretRoomInteractable secret = GameScenes.Add<SecretRoomInteractable>(room);
            Serialized.Set(secret, "DecoyCollider", decoyCollider);
            Serialized.Set(secret, "SecretRoomNotification", notification);

            // The decoys are placed at tile row 16 and start active. The content goes two tiles
            // higher, at row 18, and starts inactive.
            Group(parent, "Decoy", "SecretRoomDecoy", 16 * tile, true, "Bush");
            Group(parent, "Content", "SecretRoomContent", 18 * tile, false, "Treasure");
            // GiveMaterials also includes inactive children, so the hidden content sprites receive
            // a material as well.
            ExploreProps.GiveMaterials(parent);
            return parent;
        }

        private static void Group(GameObject parent, string name, string type, float y, bool active, params string[] props)
        {
            GameObject group = GameScenes.Child(parent, name);
            AreaPropGroup propGroup = GameScenes.Add<AreaPropGroup>(group);
            // DisassembleType is a non-public nested enum, so it is looked up by reflection and
            // the type string is parsed by name. Enum.Parse throws if no member of that name
            // exists.
            Serialized.Set(propGroup, "OnDisassembleType", System.Enum.Parse(typeof(AreaPropGroup).GetNestedType("DisassembleType", System.Reflection.BindingFlags.NonPublic), type));
            for (int i = 0; i < props.Length; i++)
            {
                GameObject prop = GameScenes.Child(group, props[i]);
                // The y value is already in world units. x steps two tiles per prop: the first
                // prop is at 320, the next at 384.
                prop.transform.localPosition = new Vector3((10 + 2 * i) * 32f, y, 0f);
                GameScenes.Add<SpriteRenderer>(prop).sprite = UiPrefabBuilder.BlankSprite;
                prop.SetActive(active);
            }
        }
    }
}
