// Stand-in for UnityEngine.Tilemaps.TilemapRenderer: the renderer of a tilemap; it holds its sorting and enabled state
// and draws nothing.
namespace UnityEngine.Tilemaps
{
    public sealed class TilemapRenderer : Renderer
    {
    }
}
