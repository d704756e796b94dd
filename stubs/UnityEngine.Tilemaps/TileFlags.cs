// Stand-in for UnityEngine.Tilemaps.TileFlags: a cell's locks. A locked colour or transform comes from the tile and
// cannot be set on the tilemap (SetColor, SetTransformMatrix) until the flag is removed.
using System;

namespace UnityEngine.Tilemaps
{
    [Flags]
    public enum TileFlags
    {
        None = 0,
        LockColor = 1 << 0,
        LockTransform = 1 << 1,
    }
}
