/*
 * Stores a multi-line string per tile name and returns it for a given tile. Each string is wrapped
 * in a small class so the inspector shows it as a text area.
 */
using System;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "TileStringTable", menuName = "ValleLia/TacticMap/Props/TileStringTable")]
    public class TileStringTable : RentetorScriptableObject, ISerializationCallbackReceiver
    {
        [Serializable]
        private class TileNameTextDictionary : SerializedDictionary<string, Text, TileNameTextPair> { }
        [Serializable]
        private class TileNameTextPair : Pair<string, Text>
        {
        }

        [Serializable]
        private class Text
        {
            [SerializeField, TextArea(4, 10)]
            public string text = "";
        }

        [SerializeField, HideInInspector]
        private TileNameTextDictionary _entriesByTileName;
        public bool TryGetText(MsTile tile, out string text)
        {
            // A null tile or an unknown name gives false and an empty string, so a miss never
            // hands out null text.
            if (tile == null || !_entriesByTileName.TryGetValue(tile.name, out var t))
            {
                text = string.Empty;
                return false;
            }
            text = t.text;
            return true;
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }
    }
}
