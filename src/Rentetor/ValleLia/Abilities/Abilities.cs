using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// A serializable group of abilities: the ones a sheet lists, or the ones a unit has.
    /// </summary>
    [Serializable]
    public class Abilities
    {
        [SerializeField] private List<Ability> _abilities = new List<Ability>();

        private List<Ability> Entries => _abilities ??= new List<Ability>();

        /// <summary>
        /// Null entries are skipped; an ability already here is added again.
        /// </summary>
        public void Add(IEnumerable<Ability> abilities)
        {
            if (abilities == null)
            {
                return;
            }

            foreach (var ability in abilities)
            {
                if (ability != null)
                {
                    Entries.Add(ability);
                }
            }
        }

        public bool Contains(Ability ability) => Entries.Contains(ability);

        public void Fill(List<Ability> abilities)
        {
            abilities.AddRange(Entries);
        }

        public void Fill(HashSet<Ability> abilities)
        {
            abilities.UnionWith(Entries);
        }

        /// <summary>
        /// A pooled copy of the abilities; dispose the returned handle to give the list back.
        /// </summary>
        public PoolableList<Ability> Pool(out List<Ability> abilities) => PoolableList<Ability>.Pool(Entries, out abilities);

        public void Clear()
        {
            Entries.Clear();
        }
    }
}
