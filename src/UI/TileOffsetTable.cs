/*
 * Holds a world offset per tile, keyed by the tile asset's name, and returns it for a given tile.
 */
using System;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "TileOffsetTable", menuName = "ValleLia/TacticMap/Props/TileOffsetTable")]
    public class TileOffsetTable : RentetorScriptableObject, ISerializationCallbackReceiver
    {
        [Serializable]
        private class TileNameOffsetDictionary : SerializedDictionary<string, Vector3, TileNameOffsetPair> { }
        [Serializable]
        private class TileNameOffsetPair : Pair<string, Vector3> { }

        [SerializeField, HideInInspector]
        private TileNameOffsetDictionary _tableByTileName;

        public bool TryGetOffset(MsTile tile, out Vector3 offset)
        {
            if (tile == null)
            {
                offset = default;
                return false;
            }
            // Lookup is by name, so tile assets with the same name share one offset. A null tile
            // returns false with a zero vector.
            return _tableByTileName.TryGetValue(tile.name, out offset);
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
