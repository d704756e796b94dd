// Stand-in for UnityEngine.GridLayout: the base of Grid and Tilemap, converting between cell coordinates and local or
// world positions. The maths are the engine's for the rectangular and isometric layouts (cell gap and swizzle are not
// modelled): a rectangular cell (x, y, z) sits at (x, y, z) * cellSize; an isometric cell is a diamond whose bottom
// corner sits at ((x - y) * cellSize.x / 2, (x + y) * cellSize.y / 2, z * cellSize.z). Local space is the component's
// transform.
namespace UnityEngine
{
    public abstract class GridLayout : Behaviour
    {
        public enum CellLayout
        {
            Rectangle = 0,
            Isometric = 2,
        }

        public Vector3 cellSize => LayoutCellSize;

        internal abstract Vector3 LayoutCellSize { get; }

        internal abstract CellLayout LayoutCellLayout { get; }

        public Vector3 CellToLocal(Vector3Int cellPosition) => CellToLocalInterpolated(cellPosition);

        public Vector3 CellToLocalInterpolated(Vector3 cellPosition)
        {
            var size = LayoutCellSize;
            if (LayoutCellLayout == CellLayout.Isometric)
            {
                return new Vector3(
                    (cellPosition.x - cellPosition.y) * size.x * 0.5f,
                    (cellPosition.x + cellPosition.y) * size.y * 0.5f,
                    cellPosition.z * size.z);
            }
            return new Vector3(cellPosition.x * size.x, cellPosition.y * size.y, cellPosition.z * size.z);
        }

        public Vector3 LocalToCellInterpolated(Vector3 localPosition)
        {
            var size = LayoutCellSize;
            var z = size.z == 0f ? 0f : localPosition.z / size.z;
            if (LayoutCellLayout == CellLayout.Isometric)
            {
                var a = localPosition.x / (size.x * 0.5f);
                var b = localPosition.y / (size.y * 0.5f);
                return new Vector3((b + a) * 0.5f, (b - a) * 0.5f, z);
            }
            return new Vector3(localPosition.x / size.x, localPosition.y / size.y, z);
        }

        /// <summary>The cell that holds the local position.</summary>
        public Vector3Int LocalToCell(Vector3 localPosition) => Vector3Int.FloorToInt(LocalToCellInterpolated(localPosition));

        public Vector3 LocalToWorld(Vector3 localPosition) => transform.TransformPoint(localPosition);

        public Vector3 WorldToLocal(Vector3 worldPosition) => transform.InverseTransformPoint(worldPosition);

        /// <summary>The world position of the cell's origin corner.</summary>
        public Vector3 CellToWorld(Vector3Int cellPosition) => LocalToWorld(CellToLocal(cellPosition));

        /// <summary>The cell that holds the world position.</summary>
        public Vector3Int WorldToCell(Vector3 worldPosition) => LocalToCell(WorldToLocal(worldPosition));
    }
}
