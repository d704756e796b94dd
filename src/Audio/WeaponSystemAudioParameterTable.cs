/*
 * Writes a float chosen by a weapon's system into an audio parameter dictionary, under this
 * table's parameter name. The weapon overload goes from weapon to sheet to system and stops on any
 * missing link. It then defers to the system overload, which writes the system's entry value, or
 * the default's when the system has no entry.
 */
namespace Rentetor.ValleLia.TacticMap.Audio {

    using System;
    using System.Collections.Generic;
    using Rentetor.Tools.Audio;
    using Rentetor.Tools.Generic;

    using Rentetor.ValleLia.LevelBuilding;
    using Rentetor.ValleLia.Characters;

    using Sirenix.OdinInspector;

    using UI;
    using Rentetor.ValleLia.Vehicles;
    using Rentetor.ValleLia.Weapons;
    using Rentetor.ValleLia.Abilities;

    using UnityEngine;
    using Sirenix.Utilities;

    public class WeaponSystemAudioParameterTable : RentetorScriptableObject {

        [SerializeField] private AudioParameter _parameter;

        [SerializeField] private SerializedDictionary<ValleLia.Weapons.WeaponSystem, Entry> _entries;
        [Header("Default")]
        [SerializeField] private Entry _default;
        [SerializeField] private List<ValleLia.Weapons.WeaponSystem> _sheetsWithoutEntries;


        #region Accessors
        public void Fill(WeaponInstance weapon, Dictionary<string, float> parameters) {
            if (_parameter.Name.IsNullOrEmpty() || weapon.IsNull() || weapon.Sheet.IsNull() || weapon.Sheet.System.IsNull()) {
                return;
            }
            Fill(weapon.Sheet.System, parameters);
        }

        public void Fill(ValleLia.Weapons.WeaponSystem system, Dictionary<string, float> parameters) {
            if (_parameter.IsNull() || _parameter.Name.IsNullOrEmpty() || system.IsNull()) {
                return;
            }

            // No exclusion list is consulted here, so any system missing from _entries gets the
            // default value.
            if (!_entries.TryGetValue(system, out Entry entry)) {
                entry = _default;
            }
            parameters[_parameter.Name] = entry.value;
        }
        #endregion

        [Serializable] private class Entry {
            public float value;
            public string label;
        }
    }
}
