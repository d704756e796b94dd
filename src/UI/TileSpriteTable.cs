/*
 * Supplies a sprite for each tile asset by handing its serialized tile-to-sprite dictionary to the
 * SpriteTable base through the overridden Dictionary property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools;
using Rentetor.Tools.Tables;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [CreateAssetMenu(fileName = "TileSpriteTable", menuName = "ValleLia/TacticMap/Props/TileSpriteTable")]
    public class TileSpriteTable : SpriteTable<TileBase>
    {
        [Serializable]
        private class TileSpriteDictionary : SerializedDictionary<TileBase, Sprite, TileSpritePair> { }
        [Serializable]
        private class TileSpritePair : Pair<TileBase, Sprite>
        {

        }

        /// <summary>
        /// FormerlySerializedAs makes data serialized under the name _table load into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_table")]
        private TileSpriteDictionary _entries;

        protected override IDictionary<TileBase, Sprite> Dictionary => _entries;
    }
}
