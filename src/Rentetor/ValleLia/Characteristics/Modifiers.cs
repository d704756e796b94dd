using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;
using static Rentetor.ValleLia.Characteristics.ModifierImplementation;

namespace Rentetor.ValleLia.Characteristics
{
    /// <summary>
    /// A set of characteristic modifiers: the serialized ones of an asset, or, at run time, the
    /// combination of every set added to it. Adding a set appends its entries and removing it takes
    /// out the last copy of each, so an add followed by the matching remove leaves the values as
    /// they were, whatever was added in between.
    /// </summary>
    [Serializable]
    public class Modifiers : IModifiers, IPoolable, IDisposable
    {
        [SerializeField] private List<CharacteristicModifier> _modifiers = new List<CharacteristicModifier>();
        [NonSerialized] private List<RuntimeModifier> _runtimeModifiers;

        private List<CharacteristicModifier> Entries => _modifiers ??= new List<CharacteristicModifier>();
        private List<RuntimeModifier> RuntimeEntries => _runtimeModifiers ??= new List<RuntimeModifier>();

        internal bool IsEmpty => Entries.Count == 0 && (_runtimeModifiers == null || _runtimeModifiers.Count == 0);

        /// <summary>
        /// An empty set from the pool; give it back with Free or Dispose.
        /// </summary>
        public static Modifiers Pool() => StaticPooler<Modifiers>.Get();

        public void Free() => StaticPooler.Free(this);

        #region Add and remove

        /// <summary>
        /// A null set adds nothing.
        /// </summary>
        public void Add(Modifiers modifiers)
        {
            if (modifiers == null)
            {
                return;
            }

            Entries.AddRange(modifiers.Entries);
            if (modifiers._runtimeModifiers != null)
            {
                RuntimeEntries.AddRange(modifiers._runtimeModifiers);
            }
        }

        /// <summary>
        /// Takes out one copy of each entry of the set, the most recently added one.
        /// </summary>
        public void Remove(Modifiers modifiers)
        {
            if (modifiers == null)
            {
                return;
            }

            // Backwards, so that removing a set from itself empties it.
            var entries = modifiers.Entries;
            for (int i = entries.Count - 1; i >= 0; i--)
            {
                RemoveLast(Entries, entries[i]);
            }

            if (modifiers._runtimeModifiers != null && _runtimeModifiers != null)
            {
                var runtimeEntries = modifiers._runtimeModifiers;
                for (int i = runtimeEntries.Count - 1; i >= 0; i--)
                {
                    RemoveLast(_runtimeModifiers, runtimeEntries[i]);
                }
            }
        }

        /// <summary>
        /// A null modifier (e.g. an id a save holds but no table knows) adds nothing.
        /// </summary>
        public void Add(CharacteristicModifier modifier)
        {
            if (modifier != null)
            {
                Entries.Add(modifier);
            }
        }

        public void Add(RuntimeModifier modifier)
        {
            RuntimeEntries.Add(modifier);
        }

        public void Remove(RuntimeModifier modifier)
        {
            if (_runtimeModifiers != null)
            {
                RemoveLast(_runtimeModifiers, modifier);
            }
        }

        public void Clear()
        {
            Entries.Clear();
            _runtimeModifiers?.Clear();
        }

        private static void RemoveLast<T>(List<T> list, T item)
        {
            int index = list.LastIndexOf(item);
            if (index >= 0)
            {
                list.RemoveAt(index);
            }
        }

        #endregion

        #region Queries

        /// <summary>
        /// True when every entry of the set is here at least as many times as in the set; an empty
        /// or null set is never contained.
        /// </summary>
        public bool Contains(Modifiers modifiers)
        {
            if (modifiers == null || modifiers.IsEmpty)
            {
                return false;
            }

            foreach (var modifier in modifiers.Entries)
            {
                if (Count(Entries, modifier) < Count(modifiers.Entries, modifier))
                {
                    return false;
                }
            }

            if (modifiers._runtimeModifiers != null)
            {
                foreach (var modifier in modifiers._runtimeModifiers)
                {
                    if (_runtimeModifiers == null
                        || Count(_runtimeModifiers, modifier) < Count(modifiers._runtimeModifiers, modifier))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Appends the asset modifiers; runtime modifiers have no asset and are left out.
        /// </summary>
        public void Fill(List<CharacteristicModifier> modifiers)
        {
            modifiers.AddRange(Entries);
        }

        /// <summary>
        /// Applies to the value every modifier of the characteristic, operation by operation in
        /// <see cref="ModifierImplementation.ApplicationOrder"/>, and in the order they were added
        /// within one operation. A null characteristic selects the modifiers that name none (e.g.
        /// cost modifiers).
        /// </summary>
        public int GetModifiedValue(Characteristic characteristic, int value)
        {
            foreach (var operation in ApplicationOrder)
            {
                foreach (var modifier in Entries)
                {
                    if (modifier != null && modifier.Characteristic == characteristic && modifier.Modifier.Operation == operation)
                    {
                        value = modifier.Modifier.GetModifiedValue(value);
                    }
                }

                if (_runtimeModifiers == null)
                {
                    continue;
                }

                foreach (var modifier in _runtimeModifiers)
                {
                    if (modifier.Characteristic == characteristic && modifier.Modifier.Operation == operation)
                    {
                        value = modifier.Modifier.GetModifiedValue(value);
                    }
                }
            }

            return value;
        }

        private static int Count<T>(List<T> list, T item)
        {
            int count = 0;
            foreach (var element in list)
            {
                if (EqualityComparer<T>.Default.Equals(element, item))
                {
                    count++;
                }
            }
            return count;
        }

        #endregion

        #region IPoolable

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            Clear();
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            Free();
        }

        #endregion
    }
}
