using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// An enemy of the level design: per level (1 for the first entry) the character it is, with the abilities,
    /// modifiers and weapons it gets. A level past the last entry uses the last one. Enemies spawning together act
    /// in decreasing priority. The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemySheet", menuName = "ValleLia/LevelBuilding/EnemySheet")]
    public class EnemySheet : RentetorScriptableObject
    {
        /// <summary>
        /// What the enemy is at one level.
        /// </summary>
        [Serializable]
        public class Level
        {
            [SerializeField] private CharacterSheet _sheet;
            [SerializeField] private List<Ability> _abilities = new List<Ability>();
            [SerializeField] private Modifiers _modifiers = new Modifiers();
            [SerializeField] private List<WeaponSheet> _weapons = new List<WeaponSheet>();

            public CharacterSheet Sheet => _sheet;
            public List<Ability> Abilities => _abilities;
            public Modifiers Modifiers => _modifiers;
            public List<WeaponSheet> Weapons => _weapons;
        }

        [SerializeField] private List<Level> _levels = new List<Level>();
        [SerializeField] private int _priority;
        [SerializeField] private BiomeSheet _biome;

        public string UniqueId => name;

        public int Priority => _priority;

        /// <summary>
        /// The biome the enemy is endemic to; none for an enemy found anywhere.
        /// </summary>
        public BiomeSheet Biome => _biome;

        public CharacterSheet GetSheet(int level) => GetLevel(level)?.Sheet;

        public void FillAbilities(Abilities.Abilities abilities, int level)
        {
            var entry = GetLevel(level);
            if (entry != null)
            {
                abilities.Add(entry.Abilities);
            }
        }

        public void FillModifiers(IModifiers modifiers, int level)
        {
            var entry = GetLevel(level);
            if (entry != null)
            {
                modifiers.Add(entry.Modifiers);
            }
        }

        public void FillWeapons(int level, List<WeaponSheet> weapons)
        {
            var entry = GetLevel(level);
            if (entry != null)
            {
                weapons.AddRange(entry.Weapons);
            }
        }

        private Level GetLevel(int level)
        {
            if (_levels.Count == 0)
            {
                return null;
            }
            return _levels[Mathf.Clamp(level - 1, 0, _levels.Count - 1)];
        }
    }
}
