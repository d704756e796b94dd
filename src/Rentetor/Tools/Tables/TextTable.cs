using System;
using System.Collections.Generic;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.Tables;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Asset table giving a localized text per item: each item of the table has an entry of the string table, named
    /// by the item's key. An item that is not one of the table's gets the default text and false.
    /// </summary>
    public abstract class TextTable<T> : RentetorScriptableObject, IValueProvider<T, LocalizedStringHandler>
    {
        /// <summary>One row of the table, as the editor writes it into the string table.</summary>
        [Serializable]
        public struct STextTableEntry
        {
            [SerializeField] private T _value;

            public STextTableEntry(T value)
            {
                _value = value;
            }

            public T Value => _value;
        }

        [SerializeField] private TableReference _table;
        [SerializeField] private LocalizedStringHandler _default;

        private readonly Dictionary<string, LocalizedStringHandler> _texts = new Dictionary<string, LocalizedStringHandler>();

        public bool TryGetValue(T input, out LocalizedStringHandler output)
        {
            if (input == null || !TryGetKey(input, out var key))
            {
                output = _default;
                return false;
            }
            if (!_texts.TryGetValue(key, out output))
            {
                output = new LocalizedStringHandler(_table, key);
                _texts[key] = output;
            }
            return true;
        }

        /// <summary>The item whose entry is named key.</summary>
        public abstract bool TryGetItem(string key, out T item);

        /// <summary>The name of the item's entry, when the item is one of the table's.</summary>
        protected abstract bool TryGetKey(T input, out string key);

        /// <summary>The rows the editor writes into the string table.</summary>
        protected abstract IEnumerable<STextTableEntry> EditorEntriesToFill();

        /// <summary>The smart arguments the editor offers when it writes the row's text.</summary>
        protected virtual void EditorFillEntrySmartArgs(STextTableEntry item, IDictionary<string, object> args)
        {
            if (TryGetKey(item.Value, out var key))
            {
                args["Key"] = key;
            }
        }
    }
}
