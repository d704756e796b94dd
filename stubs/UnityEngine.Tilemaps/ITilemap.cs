// Stand-in for UnityEngine.Tilemaps.ITilemap: the view of a tilemap that the engine gives a tile when it asks for the
// tile's data.
namespace UnityEngine.Tilemaps
{
    public class ITilemap
    {
        private readonly Tilemap _tilemap;

        internal ITilemap(Tilemap tilemap)
        {
            _tilemap = tilemap;
        }
    }
}
