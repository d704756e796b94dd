/*
 * Describes one character's mission setup (sheet, weapon list and ability list) plus runtime-only
 * data that is not serialized, and recycles instances through StaticPooler. Prepare makes sure the
 * two serialized lists exist, and ResetElement empties the lists and drops the references. Pool
 * copies the current contents into a pooled instance, and Dispose hands this one back.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    public class CharacterMissionConfig : IPoolable
    {
        public CharacterSheet character;
        public List<WeaponMissionConfig> weapons;
        public List<Ability> abilities;
        [NonSerialized] private List<SpecialActionProxy> _specialActions;
        [NonSerialized] public CharacterInstanceData instanceData;
        [NonSerialized] public EnemyInstanceData enemyData;

        /// <summary>
        /// Created on first access, so callers never get null, even after deserialization leaves
        /// the non-serialized field empty.
        /// </summary>
        public List<SpecialActionProxy> SpecialActions => _specialActions ??= new List<SpecialActionProxy>(10);

        public override string ToString()
        {
            return character?.ToString() + " config";
        }

        public CharacterMissionConfig Pool()
        {
            // The pooled instance's weapons and abilities lists must already exist, as Prepare
            // provides, because the lines below add into them instead of assigning this instance's
            // lists. The elements themselves and the remaining fields are carried over as they
            // are.
            CharacterMissionConfig newInstace = StaticPooler<CharacterMissionConfig>.Get();
            newInstace.character = character;
            newInstace.weapons.AddRangeNotNullNoDuplicate(weapons);
            newInstace.abilities.AddRangeNotNullNoDuplicate(abilities);
            newInstace.SpecialActions.AddRangeNotNullNoDuplicate(SpecialActions);
            newInstace.instanceData = instanceData;
            newInstace.enemyData = enemyData;
            return newInstace;
        }

        public void Prepare()
        {
            weapons = weapons ?? new List<WeaponMissionConfig>(10);
            abilities = abilities ?? new List<Ability>(10);
        }

        /// <summary>
        /// The lists are cleared in place rather than dropped, so the next use of this pooled
        /// instance can reuse them.
        /// </summary>
        public void ResetElement()
        {
            character = null;
            weapons?.Clear();
            abilities?.Clear();
            SpecialActions.Clear();
            instanceData = default;
            enemyData = default;
        }

        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }

    [Serializable]
    public class WeaponMissionConfig
    {
        public ValleLia.Weapons.WeaponSheet sheet;
        public List<WeaponMods.WeaponModSheet> mods;

        [NonSerialized] public string slot;
        [NonSerialized] public int ammo = -1;
        [NonSerialized] public int magazines = -1;
    }
}
