using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// A box of the grid that casts a shadow: its first cell (z: elevation) and its size (x, y in
    /// cells, z in elevation steps).
    /// </summary>
    public struct SOrthographicShadowVolume
    {
        public Vector3Int origin;
        public Vector3Int size;
    }
}
