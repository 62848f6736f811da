// Stand-in for UnityEngine.GridLayout and UnityEngine.Grid (Unity engine): rectangular cell layout and cell/local/world conversion.
namespace UnityEngine
{
    public class GridLayout : Behaviour
    {
        public Vector3 cellSize => GetCellSize();
        public Vector3 cellGap => GetCellGap();

        internal virtual Vector3 GetCellSize()
        {
            return Vector3.one;
        }

        internal virtual Vector3 GetCellGap()
        {
            return Vector3.zero;
        }

        /// <summary>Where a cell's center lies inside the cell (Grid: the middle; Tilemap: its tileAnchor).</summary>
        internal virtual Vector3 CellAnchor()
        {
            return new Vector3(0.5f, 0.5f, 0f);
        }

        public Vector3 CellToLocal(Vector3Int cellPosition)
        {
            Vector3 step = cellSize + cellGap;
            return new Vector3(cellPosition.x * step.x, cellPosition.y * step.y, cellPosition.z * step.z);
        }

        public Vector3Int LocalToCell(Vector3 localPosition)
        {
            Vector3 step = cellSize + cellGap;
            return new Vector3Int(FloorDiv(localPosition.x, step.x), FloorDiv(localPosition.y, step.y), FloorDiv(localPosition.z, step.z));
        }

        public Vector3 GetCellCenterLocal(Vector3Int position)
        {
            return CellToLocal(position) + Vector3.Scale(CellAnchor(), cellSize);
        }

        private static int FloorDiv(float value, float step)
        {
            if (Mathf.Abs(step) < 1e-6f)
            {
                return 0;
            }
            // A small tolerance so that a cell's own corner maps back to the cell despite float error.
            return Mathf.FloorToInt(value / step + 1e-4f);
        }
    }

    public class Grid : GridLayout
    {
        private Vector3 m_CellSize = Vector3.one;
        private Vector3 m_CellGap = Vector3.zero;

        public new Vector3 cellSize
        {
            get { return m_CellSize; }
            set { m_CellSize = value; }
        }

        public new Vector3 cellGap
        {
            get { return m_CellGap; }
            set { m_CellGap = value; }
        }

        internal override Vector3 GetCellSize()
        {
            return m_CellSize;
        }

        internal override Vector3 GetCellGap()
        {
            return m_CellGap;
        }
    }
}
