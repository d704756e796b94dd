using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// One extra tile of a composite prop: the tile to spawn and its offset in cells from the
    /// prop's origin.
    /// </summary>
    [Serializable]
    public class CompositeTileEntryRef
    {
        public AssetReferenceT<MsTile> tileRef;
        public Vector2Int offsetFromPivot;
    }
}
