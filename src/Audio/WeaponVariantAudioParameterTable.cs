/*
 * Writes a float chosen by a weapon's sheet into an audio parameter dictionary, under this table's
 * parameter name. It uses the default entry when the sheet has no entry of its own. A missing
 * parameter, name, weapon or sheet writes nothing.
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

    public class WeaponVariantAudioParameterTable : RentetorScriptableObject {

        [SerializeField] private AudioParameter _parameter;

        [SerializeField] private SerializedDictionary<WeaponSheet, Entry> _entries;
        [Header("Default")]
        [SerializeField] private Entry _default;
        [SerializeField] private List<WeaponSheet> _sheetsWithoutEntries;


        #region Accessors
        public void Fill(WeaponInstance weapon, Dictionary<string, float> parameters) {
            if (_parameter.IsNull() || _parameter.Name.IsNullOrEmpty() || weapon.IsNull() || weapon.Sheet.IsNull()) {
                return;
            }

            if (!_entries.TryGetValue(weapon.Sheet, out Entry entry)) {
                entry = _default;
            }
            // This overwrites any earlier value under the same name, so when several tables share
            // a parameter name, the one filled last decides the value.
            parameters[_parameter.Name] = entry.value;
        }
        #endregion

        [Serializable] private class Entry {
            public float value;
            public string label;
        }
    }
}
