// Stand-in for UnityEngine.Tilemaps.TileBase: the base of tile assets. A tilemap asks a tile what to show in a cell
// (sprite, colour, transform, flags) when the tile is set there and when the cell is refreshed.
namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
        /// <summary>Fills tileData with what the tile shows at position in tilemap; the base tile shows nothing.</summary>
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData)
        {
        }
    }
}
