using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace Rentetor.Tools.Localization
{
    /// <summary>
    /// Serialized handle on one entry of a string table, with the named smart variables its text is formatted with
    /// ({Count} reads the variable set under "Count"). Its text is the entry's smart string; a missing entry gives
    /// its key.
    /// </summary>
    [Serializable]
    public class LocalizedStringHandler
    {
        [SerializeField] private LocalizedString _string = new LocalizedString();

        public LocalizedStringHandler()
        {
        }

        public LocalizedStringHandler(TableReference table, TableEntryReference entry)
        {
            _string = new LocalizedString(table, entry);
        }

        /// <summary>Raised with the new text; a new listener gets the current text at once.</summary>
        public event LocalizedString.ChangeHandler StringChanged
        {
            add
            {
                LocalizationExtensions.EnsureFormatters();
                _string.StringChanged += value;
            }
            remove => _string.StringChanged -= value;
        }

        /// <summary>True when no table or no entry is set.</summary>
        public bool IsEmpty => _string.IsEmpty;

        /// <summary>The smart variable read by the placeholders named <paramref name="key"/>.</summary>
        public IVariable this[string key]
        {
            get => _string.TryGetValue(key, out var variable) ? variable : null;
            set => _string[key] = value;
        }

        /// <summary>
        /// The entry's text formatted with the handler's variables. With <paramref name="validate"/>, an entry that
        /// the string tables lack is reported as a warning.
        /// </summary>
        public string GetLocalizedString(bool validate = true)
        {
            LocalizationExtensions.EnsureFormatters();
            if (validate && !IsEmpty && !IsValid())
            {
                Debug.LogWarning($"Missing localized string {_string}");
            }
            return _string.GetLocalizedString();
        }

        /// <summary>The name of the entry (resolved through the table's keys for an entry set by id).</summary>
        public string GetKey()
        {
            var table = LocalizationSettings.StringDatabase.GetTable(_string.TableReference);
            return _string.TableEntryReference.ResolveKeyName(table?.SharedData);
        }

        /// <summary>True when the string tables hold the entry.</summary>
        public bool IsValid()
        {
            var table = LocalizationSettings.StringDatabase.GetTable(_string.TableReference);
            return !IsEmpty && table?.GetEntryFromReference(_string.TableEntryReference) != null;
        }

        /// <summary>True when the handler refers to that entry of that table.</summary>
        public bool Match(TableReference table, TableEntryReference entry) =>
            _string.TableReference.Equals(table) && _string.TableEntryReference.Equals(entry);

        /// <summary>
        /// Sets the value of the variable named <paramref name="key"/>, adding a new <typeparamref name="TVariable"/>
        /// when the handler has none of that kind under that name.
        /// </summary>
        public void SetOrCreateVariable<TValue, TVariable>(string key, TValue value)
            where TVariable : Variable<TValue>, new()
        {
            if (!(this[key] is TVariable variable))
            {
                variable = new TVariable { Value = value };
                this[key] = variable;
            }
            else if (EqualityComparer<TValue>.Default.Equals(variable.Value, value))
            {
                // The same object may have changed in place: the text is refreshed all the same.
                _string.RefreshString();
            }
            else
            {
                variable.Value = value;
            }
        }

        public override string ToString() => _string.ToString();
    }
}
