using System;
using System.Collections.Generic;
using System.Reflection;
using Rentetor.Tools;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Weapons;
using UnityEngine;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// The projectiles and tiling effects of the weapons, by direction. An entry may be kept for one attacker (a
    /// character with its own look for a weapon) or for one direction; the most specific entry wins: the attacker's
    /// over any attacker's, the direction's over any direction's (None). The configs handed out are pooled copies
    /// that the caller gives back.
    /// </summary>
    [CreateAssetMenu(fileName = "WeaponFxTable", menuName = "ValleLia/Fx/WeaponFxTable")]
    public class WeaponFxTable : RentetorScriptableObject
    {
        /// <summary>
        /// A weapon's projectile for one attacker (none for any) and one direction (None for any).
        /// </summary>
        [Serializable]
        public class ProjectileEntry
        {
            public WeaponSheet weapon;
            public CharacterSheet attacker;
            public EDirection direction = EDirection.None;
            public PoolableProjectileConfig config = new PoolableProjectileConfig();
        }

        /// <summary>
        /// A weapon's tiling effect for one direction (None for any).
        /// </summary>
        [Serializable]
        public class TilingFxEntry
        {
            public WeaponSheet weapon;
            public EDirection direction = EDirection.None;
            public PoolableTilingFxConfig config = new PoolableTilingFxConfig();
        }

        [SerializeField] private List<ProjectileEntry> _projectiles = new List<ProjectileEntry>();
        [SerializeField] private List<TilingFxEntry> _tilingFx = new List<TilingFxEntry>();

        /// <summary>
        /// A pooled copy of the weapon's projectile for the direction (and the attacker, when it has its own);
        /// dispose it when done. False for a weapon without projectile.
        /// </summary>
        public bool TryGetProjectileConfig(WeaponSheet weapon, EDirection direction, out PoolableProjectileConfig config,
            CharacterSheet attacker = null)
        {
            config = null;
            ProjectileEntry best = null;
            int bestScore = -1;
            if (weapon != null)
            {
                foreach (var entry in _projectiles)
                {
                    if (entry.weapon != weapon || entry.config == null
                        || (entry.attacker != null && entry.attacker != attacker)
                        || (entry.direction != EDirection.None && entry.direction != direction))
                    {
                        continue;
                    }
                    int score = (entry.attacker != null ? 2 : 0) + (entry.direction != EDirection.None ? 1 : 0);
                    if (score > bestScore)
                    {
                        best = entry;
                        bestScore = score;
                    }
                }
            }
            if (best == null)
            {
                return false;
            }
            config = CopyOf(best.config);
            return true;
        }

        /// <summary>
        /// A pooled copy of the weapon's tiling effect for the direction; Free it when done. False for a weapon
        /// without one.
        /// </summary>
        public bool TryGetTilingFxConfig(WeaponSheet weapon, EDirection direction, out PoolableTilingFxConfig config)
        {
            config = null;
            TilingFxEntry best = null;
            if (weapon != null)
            {
                foreach (var entry in _tilingFx)
                {
                    if (entry.weapon != weapon || entry.config == null
                        || (entry.direction != EDirection.None && entry.direction != direction))
                    {
                        continue;
                    }
                    if (best == null || entry.direction != EDirection.None)
                    {
                        best = entry;
                    }
                }
            }
            if (best == null)
            {
                return false;
            }
            config = CopyOf(best.config);
            return true;
        }

        /// <summary>
        /// A pooled element holding the source's field values (lists and curves are shared, not copied).
        /// </summary>
        private static T CopyOf<T>(T source) where T : class
        {
            T copy = StaticPooler<T>.Get();
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                field.SetValue(copy, field.GetValue(source));
            }
            return copy;
        }
    }
}
