/*
 * Accumulates adrenaline changes per character in a dictionary created on first use. Add sums
 * repeated contributions for the same unit, GetAdrenaline reads 0 for units never added, and Reset
 * empties the totals between computations.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    public class AdrenalineContext
    {
        private Dictionary<CharacterInstance, int> _adrenalines;
        private Dictionary<CharacterInstance, int> Adrenalines => _adrenalines ??= new Dictionary<CharacterInstance, int>();

        internal void Reset() => Adrenalines.Clear();

        /// <summary>
        /// Returns the unit's running total after this change. For example, Add(u, 3) then Add(u,
        /// -1) stores 2 and returns 2. A null unit logs an error, stores nothing and returns 0.
        /// </summary>
        internal int Add(CharacterInstance unit, int adrenaline)
        {
            if (unit.IsNull())
            {
                Debug.LogError("Tried to add Adrenaline to a null unit!");
                return 0;
            }

            var dictionary = Adrenalines; 
            if (dictionary.TryGetValue(unit, out var count))
            {
                dictionary[unit] = count + adrenaline;
                return count + adrenaline;
            }

            dictionary.Add(unit, adrenaline);
            return adrenaline;
        }

        /// <summary>
        /// Hands out the live dictionary itself, so later Add or Reset calls change what the caller
        /// sees.
        /// </summary>
        internal IEnumerable<KeyValuePair<CharacterInstance, int>> GetValues() => Adrenalines;

        public int GetAdrenaline(CharacterInstance unit)
        {
            return Adrenalines.TryGetValue(unit, out var adrenaline) ? adrenaline : 0;
        }
    }
}
