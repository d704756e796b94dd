/*
 * Asset that lists the abilities each weapon mod grants and filters them into a caller's list for
 * a given weapon system. Abilities that have a modifier entry for that system in _modifiers are
 * added every time they appear. The others are added only if not already present. The list
 * overload accumulates over several mods.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools.References;
using Sirenix.Utilities;
using UnityEngine;

namespace Rentetor.ValleLia.WeaponMods
{
    [CreateAssetMenu(fileName = "WeaponModAbilityTable", menuName = "ValleLia/WeaponMods/WeaponModAbilityTable")]
    public class WeaponModAbilityTable : RentetorScriptableObject
    {
        [Serializable]
        private class WeaponModAbilities : Tools.Pair<WeaponModSheet, Abilities.Abilities>
        {
            
        }
        [Serializable]
        private class WeaponModAbilitiesTable : Tools.SerializedDictionary<WeaponModSheet, Abilities.Abilities, WeaponModAbilities>
        {
            
        }

        [SerializeField] private AbilityWeaponModifiersTable _modifiers;
        [SerializeField] private WeaponModAbilitiesTable _entries;
        
        public Rentetor.Tools.PoolableList<Ability> PoolAbilities(WeaponModSheet sheet, WeaponSystem system, out List<Ability> abilities)
        {
            // The returned pool handle owns `abilities`, and the caller disposes it when done with
            // the list.
            var pool = Tools.PoolableList<Ability>.Pool(out abilities);
            FillAbilities(sheet, system, abilities);
            return pool;
        }

        public void FillAbilities(WeaponModSheet sheet, WeaponSystem system, List<Ability> abilities)
        {
            // A mod with no entry adds nothing and leaves the caller's list unchanged.
            if(!_entries.TryGetValue(sheet, out Abilities.Abilities group))
            {
                return;
            }
            
            // Iterates a pooled copy that group.Pool provides, and the using block returns it when
            // the loop ends.
            using (group.Pool(out List<Ability> tempList))
            {
                foreach (Ability item in tempList)
                {
                    if (item.IsNull())
                    {
                        continue;
                    }

                    // Only whether a modifier exists matters here, since the Modifiers value is
                    // discarded. For example, an ability granted by two mods with a modifier for
                    // this system ends up in the list twice.
                    if (_modifiers.TryGetValue(item, system, out Modifiers _))
                    {
                        abilities.Add(item);
                    }
                    else
                    {
                        abilities.AddNotNullNoDuplicate(item);
                    }
                }

            }
        }


        public void FillAbilities(List<WeaponModSheet> mods, WeaponSystem system, List<Ability> abilities)
        {
            // The target list is never cleared, so results from all mods pile up in it, and null
            // entries from the mod sheets are skipped per ability.
            foreach(WeaponModSheet sheet in mods)
            {
                FillAbilities(sheet, system, abilities);
            }
        }
    }
}
