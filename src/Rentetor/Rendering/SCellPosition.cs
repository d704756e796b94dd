using UnityEngine;

namespace Rentetor.Rendering
{
    /// <summary>
    /// A grid cell (z: elevation) and whether what stands there is drawn mirrored.
    /// </summary>
    public struct SCellPosition
    {
        public Vector3Int cell;
        public bool flipX;
    }
}
