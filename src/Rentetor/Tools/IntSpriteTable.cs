/*
 * Holds one sprite per integer key in a serialized dictionary, and hands that dictionary to the
 * base sprite table through the Dictionary override.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.Tables;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Sprite per number (digits, counters, elevation signs).
    /// </summary>
    [CreateAssetMenu(fileName = "IntSpriteTable", menuName = "Rentetor/Tables/IntSpriteTable")]
    public class IntSpriteTable : SpriteTable<int>
    {
        /// <summary>
        /// A non-generic subclass, so the serializer has a concrete type for each key–sprite entry.
        /// </summary>
        [Serializable]
        private class IntSpritePair : Pair<int, Sprite>
        {
        }

        [Serializable]
        private class IntSpriteDictionary : SerializedDictionary<int, Sprite, IntSpritePair>
        {
        }

        /// <summary>
        /// Initialized here, so a newly created asset never gives Dictionary a null.
        /// </summary>
        [SerializeField] private IntSpriteDictionary _entries = new IntSpriteDictionary();

        protected override IDictionary<int, Sprite> Dictionary => _entries;
    }
}
