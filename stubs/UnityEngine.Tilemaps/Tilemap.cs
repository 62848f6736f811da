// Stand-in for UnityEngine.Tilemaps.Tilemap (Unity engine): stores tiles per cell with Unity's bounds and cell/world conversion; draws nothing.
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    public class Tilemap : GridLayout
    {
        private readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        private Vector3Int boundsMin;
        private Vector3Int boundsSize;
        [System.NonSerialized] private ITilemap tilemapView;
        private bool hasBounds;

        public Color color { get; set; } = Color.white;
        public Vector3 tileAnchor { get; set; } = new Vector3(0.5f, 0.5f, 0f);

        /// <summary>The Grid on this object or a parent that lays out the cells.</summary>
        public GridLayout layoutGrid => GetComponentInParent<Grid>();

        internal override Vector3 GetCellSize()
        {
            GridLayout grid = layoutGrid;
            return grid != null ? grid.cellSize : Vector3.one;
        }

        internal override Vector3 GetCellGap()
        {
            GridLayout grid = layoutGrid;
            return grid != null ? grid.cellGap : Vector3.zero;
        }

        /// <summary>As in Unity: the bounds grow when tiles are set and shrink only on CompressBounds.</summary>
        public BoundsInt cellBounds => new BoundsInt(boundsMin, boundsSize);
        /// <summary>
        /// Unity's Tilemap also lets origin and size be set to resize the bounds, but here both are
        /// read-only.
        /// </summary>
        public Vector3Int origin => boundsMin;
        public Vector3Int size => boundsSize;

        private ITilemap View => tilemapView ?? (tilemapView = new ITilemap(this));

        public TileBase GetTile(Vector3Int position)
        {
            TileBase tile;
            return tiles.TryGetValue(position, out tile) ? tile : null;
        }

        public T GetTile<T>(Vector3Int position) where T : TileBase
        {
            return GetTile(position) as T;
        }

        public bool HasTile(Vector3Int position)
        {
            return tiles.ContainsKey(position);
        }

        /// <summary>
        /// Unity refreshes a tile when it is set and asks it for its tile data then. This stub only
        /// stores the tile and widens the bounds, and asks for tile data only in GetSprite.
        /// </summary>
        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                tiles.Remove(position);
                return;
            }
            tiles[position] = tile;
            Grow(position);
        }

        public void SetTiles(Vector3Int[] positionArray, TileBase[] tileArray)
        {
            for (int i = 0; i < positionArray.Length && i < tileArray.Length; i++)
            {
                SetTile(positionArray[i], tileArray[i]);
            }
        }

        public void ClearAllTiles()
        {
            tiles.Clear();
            hasBounds = false;
            boundsMin = Vector3Int.zero;
            boundsSize = Vector3Int.zero;
        }

        public void CompressBounds()
        {
            if (tiles.Count == 0)
            {
                hasBounds = false;
                boundsMin = Vector3Int.zero;
                boundsSize = Vector3Int.zero;
                return;
            }
            bool first = true;
            Vector3Int min = Vector3Int.zero, max = Vector3Int.zero;
            foreach (Vector3Int position in tiles.Keys)
            {
                if (first)
                {
                    min = position;
                    max = position;
                    first = false;
                    continue;
                }
                min = Vector3Int.Min(min, position);
                max = Vector3Int.Max(max, position);
            }
            hasBounds = true;
            boundsMin = min;
            boundsSize = max - min + Vector3Int.one;
        }

        /// <summary>The sprite that the cell's tile shows there (for a rule tile, the sprite of the matching rule).</summary>
        public Sprite GetSprite(Vector3Int position)
        {
            TileBase tile = GetTile(position);
            if (tile == null)
            {
                return null;
            }
            TileData data = new TileData { color = Color.white, transform = Matrix4x4.identity };
            tile.GetTileData(position, View, ref data);
            return data.sprite;
        }

        /// <summary>Nothing is drawn, so there is no tile rendering to refresh.</summary>
        public void RefreshAllTiles()
        {
        }

        internal override Vector3 CellAnchor()
        {
            return tileAnchor;
        }

        private void Grow(Vector3Int position)
        {
            if (!hasBounds)
            {
                hasBounds = true;
                boundsMin = position;
                boundsSize = Vector3Int.one;
                return;
            }
            Vector3Int max = boundsMin + boundsSize - Vector3Int.one;
            Vector3Int newMin = Vector3Int.Min(boundsMin, position);
            Vector3Int newMax = Vector3Int.Max(max, position);
            boundsMin = newMin;
            boundsSize = newMax - newMin + Vector3Int.one;
        }
    }
}
