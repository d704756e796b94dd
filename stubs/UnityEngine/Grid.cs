// Stand-in for UnityEngine.Grid: the layout (cell size and shape) that its child tilemaps share.
namespace UnityEngine
{
    public sealed class Grid : GridLayout
    {
        [SerializeField] private Vector3 m_CellSize = new Vector3(1f, 1f, 0f);
        [SerializeField] private CellLayout m_CellLayout = CellLayout.Rectangle;

        public new Vector3 cellSize
        {
            get => m_CellSize;
            set => m_CellSize = value;
        }

        public new CellLayout cellLayout
        {
            get => m_CellLayout;
            set => m_CellLayout = value;
        }

        internal override Vector3 LayoutCellSize => m_CellSize;

        internal override CellLayout LayoutCellLayout => m_CellLayout;

        /// <summary>The world position of the cell's centre.</summary>
        public Vector3 GetCellCenterWorld(Vector3Int position) =>
            LocalToWorld(CellToLocalInterpolated(position + new Vector3(0.5f, 0.5f, 0f)));
    }
}
