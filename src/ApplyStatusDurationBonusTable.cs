/*
 * Computes extra status duration from abilities that the status owner holds.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class ApplyStatusDurationBonusTable : RentetorScriptableObject
    {
        [SerializeField]
        private List<Entry> _entries;

        [System.Serializable]
        private class Entry
        {
            public Abilities.Ability ownerRequiredAbility;
            public Status status;
            public int bonusDuration = 1;
        }

        /// <summary>
        /// Sums bonusDuration over every entry whose status matches and whose required ability the
        /// owner holds. Matching entries stack, so bonuses of 1 and 2 give 3, and no match gives 0.
        /// The pooled ability list is returned when the using block ends.
        /// </summary>
        public int GetBonus(CharacterInstance owner, Status status)
        {
            int duration = 0;
            using (owner.PoolAbilities(out List<Abilities.Ability> ownedAbilities))
            {
                foreach (Entry entry in _entries)
                {
                    if (status == entry.status && ownedAbilities.Contains(entry.ownerRequiredAbility))
                    {
                        duration += entry.bonusDuration;
                    }
                }
            }

            return duration;
        }
    }
}
