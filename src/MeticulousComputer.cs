/*
 * Keeps a weapon modifier set on every weapon with the meticulous ability while the unit holds at
 * least one status from a configured list. Each add or remove rebuilds the unit's statuses with
 * the change applied, intersects them with the list, and compares the result with a cache of units
 * whose weapons currently carry the modifiers. Modifiers are added or removed, and the unit
 * toggled in the cache, only when the two disagree. Several listed statuses therefore never stack
 * the bonus.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MeticulousComputer", menuName = "ValleLia/Statuses/MeticulousComputer")]
    internal class MeticulousComputer : StatusComputer
    {
        [SerializeField] private Ability _meticulous;
        [SerializeField] private StatusList _statusList;
        [SerializeField] private Modifiers _weaponModifiers;

        /// <summary>
        /// Units whose meticulous weapons currently carry the modifiers. It is created lazily and
        /// shared by every call on this asset, so it is the only record of which units need the
        /// bonus removed.
        /// </summary>
        private List<CharacterInstance> _cache;
        private List<CharacterInstance> Cache => _cache ??= new List<CharacterInstance>(3);

        protected override void Add(CharacterInstance unit, Status status)
        {
            Process(unit, status, true);
        }


        protected override void Remove(CharacterInstance unit, Status status)
        {
            Process(unit, status, false);
        }

        private void Process(CharacterInstance unit, Status status, bool toggle)
        {
            // Drops destroyed or null entries first, walking backwards so that RemoveAt does not
            // shift entries not yet visited.
            for (int index = Cache.Count - 1; index >= 0; index--)
            {
                if (Cache[index].IsNull())
                {
                    Cache.RemoveAt(index);
                }
            }

            using (unit.PoolStatuses(out List<Status> currentStatuses))
            using (PoolValidWeapons(unit, out List<WeaponInstance> weapons))
            {
                // A unit with no meticulous weapon is skipped entirely and never enters the cache.
                if (weapons.IsNullOrEmpty())
                {
                    return;
                }

                // The change being processed is applied to the copied list by hand: added once
                // without duplicates on Add, dropped on Remove. The result then does not depend on
                // whether the unit's own list already reflects it.
                if (toggle)
                {
                    currentStatuses.AddNotNullNoDuplicate(status);
                }
                else
                {
                    currentStatuses.Remove(status);
                }

                currentStatuses.IntersectWith(_statusList.GetValue);

                // Example: a unit in the cache holds two listed statuses and one is removed. One
                // remains, so shouldBeInCache and isInCache are both true and nothing changes.
                // Removing the last one makes shouldBeInCache false, strips the modifiers and
                // takes the unit out of the cache.
                bool shouldBeInCache = !currentStatuses.IsNullOrEmpty<Status>();
                bool isInCache = Cache.Contains(unit);
                if (shouldBeInCache != isInCache)
                {
                    foreach (WeaponInstance weapon in weapons)
                    {
                        weapon.AddModifiers(_weaponModifiers, shouldBeInCache);
                    }
                    
                    Cache.Toggle(unit);
                }
            }
        }

        /// <summary>
        /// Fills a pooled list with only those of the unit's own weapons that have the meticulous
        /// ability. The caller must dispose the returned poolable.
        /// </summary>
        private PoolableList<WeaponInstance> PoolValidWeapons(CharacterInstance unit, out List<WeaponInstance> weapons)
        {
            PoolableList<WeaponInstance> poolable = PoolableList<WeaponInstance>.Pool(out weapons);
            using (unit.PoolWeapons(Characters.EWeaponInstanceFilter.AllSelf, out List<WeaponInstance> allWeapons))
            {
                foreach (WeaponInstance weapon in allWeapons)
                {
                    if (weapon.HasAbility(_meticulous))
                    {
                        weapons.Add(weapon);
                    }
                }
            }

            return poolable;
        }
    }
}
