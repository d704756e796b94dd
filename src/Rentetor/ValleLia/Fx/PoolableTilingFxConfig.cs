using System;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// A tiling effect laid from the attacker toward the area for one weapon direction: segments
    /// of fx, each offset from the one before it, the last one drawn with tipFx at tipOffset. The
    /// weapon fx table hands out a pooled copy, given back with Free.
    /// </summary>
    [Serializable]
    public class PoolableTilingFxConfig
    {
        public FxHandle fx;
        public FxHandle tipFx;
        public bool flipX;
        /// <summary>
        /// Offset of the first segment from the attacker's position.
        /// </summary>
        public Vector3 startOffset;
        /// <summary>
        /// Offset of each further segment from the one before it.
        /// </summary>
        public Vector3 tilingOffset;
        public Vector3 tipOffset;
        public int framesBeforeFire;

        public Vector3 GetOffset(int index)
        {
            return index == 0 ? startOffset : tilingOffset;
        }

        public void Free()
        {
            StaticPooler.Free(this);
        }
    }
}
