// Stand-in for UnityEngine.Tilemaps.TileBase, Tile, TileData, TileFlags and ITilemap (Unity engine): tiles as data holders; draws nothing.
using System;

namespace UnityEngine.Tilemaps
{
    [Flags]
    public enum TileFlags
    {
        None = 0,
        LockColor = 1 << 0,
        LockTransform = 1 << 1,
        InstantiateGameObjectRuntimeOnly = 1 << 2,
        KeepGameObjectRuntimeOnly = 1 << 3,
        LockAll = LockColor | LockTransform
    }

    /// <summary>What a tile shows in a cell.</summary>
    public struct TileData
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; }
        public Matrix4x4 transform { get; set; }
        public GameObject gameObject { get; set; }
        public TileFlags flags { get; set; }
        public Tile.ColliderType colliderType { get; set; }
    }

    public abstract class TileBase : ScriptableObject
    {
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
        }
    }

    public class Tile : TileBase
    {
        public enum ColliderType
        {
            None,
            Sprite,
            Grid
        }

        public Sprite sprite;
        public Color color = Color.white;
        public GameObject gameObject;
        public TileFlags flags = TileFlags.LockColor;
        public ColliderType colliderType = ColliderType.Sprite;

        public override void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
            tileData.sprite = sprite;
            tileData.color = color;
            // Always identity, because this stub's Tile has no transform field; Unity's Tile has
            // one and copies it into the tile data here.
            tileData.transform = Matrix4x4.identity;
            tileData.gameObject = gameObject;
            tileData.flags = flags;
            tileData.colliderType = colliderType;
        }
    }

    /// <summary>The read view of a Tilemap that tiles get when asked for their data.</summary>
    public class ITilemap
    {
        private readonly Tilemap tilemap;

        internal ITilemap(Tilemap tilemap)
        {
            this.tilemap = tilemap;
        }

        public BoundsInt cellBounds => tilemap.cellBounds;

        public TileBase GetTile(Vector3Int position)
        {
            return tilemap.GetTile(position);
        }

        public T GetTile<T>(Vector3Int position) where T : TileBase
        {
            return tilemap.GetTile<T>(position);
        }
    }
}
