// Stand-in for Localization's LocalizedString (UnityEngine.Localization): a reference to a string table entry with its
// own named variables. Its text is the entry's smart string formatted with those variables and the arguments; a
// missing entry gives its key. StringChanged listeners get the text when they subscribe and again whenever a variable
// of the string changes or RefreshString is called.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.Core.Extensions;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Formats its text synchronously from the string tables held in memory. The library's
    /// LocalizedString loads its table asynchronously and also refreshes its listeners when the
    /// selected locale changes, which this stub never does because it has no locales.
    /// </summary>
    [Serializable]
    public class LocalizedString : IVariableGroup, IVariable
    {
        [SerializeField] private TableReference m_TableReference;
        [SerializeField] private TableEntryReference m_TableEntryReference;
        [SerializeField] private List<VariableNameValuePair> m_LocalVariables = new List<VariableNameValuePair>();

        private ChangeHandler _stringChanged;

        public delegate void ChangeHandler(string value);

        public LocalizedString()
        {
        }

        public LocalizedString(TableReference tableReference, TableEntryReference entryReference)
        {
            m_TableReference = tableReference;
            m_TableEntryReference = entryReference;
        }

        /// <summary>Raised with the new text; a new listener gets the current text at once.</summary>
        public event ChangeHandler StringChanged
        {
            // A new listener is called at once, inside the add, with the current text. In the
            // library that first call can come later, once the table has finished loading.
            add
            {
                if (_stringChanged == null)
                {
                    foreach (var pair in m_LocalVariables)
                    {
                        Watch(pair.variable, true);
                    }
                }
                _stringChanged += value;
                value(GetLocalizedString());
            }
            remove
            {
                _stringChanged -= value;
                if (_stringChanged == null)
                {
                    foreach (var pair in m_LocalVariables)
                    {
                        Watch(pair.variable, false);
                    }
                }
            }
        }

        public TableReference TableReference
        {
            get => m_TableReference;
            set => SetReference(value, m_TableEntryReference);
        }

        public TableEntryReference TableEntryReference
        {
            get => m_TableEntryReference;
            set => SetReference(m_TableReference, value);
        }

        public bool IsEmpty =>
            m_TableReference.ReferenceType == TableReference.Type.Empty || m_TableEntryReference.ReferenceType == TableEntryReference.Type.Empty;

        /// <summary>Arguments for the smart string's index placeholders ({0}) and members ({Name} of the first one).</summary>
        public IList<object> Arguments { get; set; }

        public IVariable this[string name]
        {
            get => TryGetValue(name, out var variable) ? variable : throw new KeyNotFoundException(name);
            set
            {
                Remove(name);
                Add(name, value);
            }
        }

        public void SetReference(TableReference table, TableEntryReference entry)
        {
            m_TableReference = table;
            m_TableEntryReference = entry;
            RefreshString();
        }

        public string GetLocalizedString() => GetLocalizedString(Arguments);

        public string GetLocalizedString(IList<object> arguments) =>
            IsEmpty ? "" : LocalizationSettings.StringDatabase.GetLocalizedString(m_TableReference, m_TableEntryReference, arguments, this);

        /// <summary>Sends the current text to the StringChanged listeners; false when there are none.</summary>
        public bool RefreshString()
        {
            if (_stringChanged == null)
            {
                return false;
            }
            _stringChanged(GetLocalizedString());
            return true;
        }

        public void Add(string name, IVariable variable)
        {
            if (ContainsKey(name))
            {
                throw new ArgumentException($"A variable named {name} already exists.", nameof(name));
            }
            m_LocalVariables.Add(new VariableNameValuePair { name = name, variable = variable });
            if (_stringChanged != null)
            {
                Watch(variable, true);
            }
            RefreshString();
        }

        public bool Remove(string name)
        {
            var index = m_LocalVariables.FindIndex(p => p.name == name);
            if (index < 0)
            {
                return false;
            }
            Watch(m_LocalVariables[index].variable, false);
            m_LocalVariables.RemoveAt(index);
            return true;
        }

        public bool ContainsKey(string name) => m_LocalVariables.Exists(p => p.name == name);

        public bool TryGetValue(string name, out IVariable value)
        {
            var pair = m_LocalVariables.Find(p => p.name == name);
            value = pair?.variable;
            return pair != null;
        }

        /// <summary>As a variable of another string, this string gives its text.</summary>
        public object GetSourceValue(ISelectorInfo selector) => GetLocalizedString();

        public override string ToString() => $"{m_TableReference}/{m_TableEntryReference}";

        private void Watch(IVariable variable, bool watch)
        {
            if (variable is IVariableValueChanged changing)
            {
                changing.ValueChanged -= OnVariableChanged;
                if (watch)
                {
                    changing.ValueChanged += OnVariableChanged;
                }
            }
        }

        private void OnVariableChanged(IVariable variable)
        {
            RefreshString();
        }

        [Serializable]
        private class VariableNameValuePair
        {
            public string name;
            [SerializeReference] public IVariable variable;
        }
    }
}
