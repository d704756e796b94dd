// Stand-in for UnityEngine.Tilemaps.TileData: what a tile tells the tilemap to show in one cell.
namespace UnityEngine.Tilemaps
{
    public struct TileData
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; }

        public Matrix4x4 transform { get; set; }

        public TileFlags flags { get; set; }
    }
}
