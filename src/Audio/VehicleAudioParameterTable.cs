/*
 * Writes a per-vehicle-sheet float into an audio parameter dictionary. The character overloads
 * pass on the unit's vehicle, or null when the unit itself is null. The overloads without a
 * parameter argument use the table's own parameter. All of them end in the last Fill, which
 * replaces a null parameter with the table's own and returns without writing when the parameter,
 * its name, the vehicle or its sheet is missing. Otherwise it writes the sheet's entry value, or
 * the default's.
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

    public class VehicleAudioParameterTable : RentetorScriptableObject {

        [SerializeField] private AudioParameter _parameter;

        [SerializeField] private SerializedDictionary<VehicleSheet, Entry> _entries;
        [Header("Default")]
        [SerializeField] private Entry _default;
        [SerializeField] private List<VehicleSheet> _sheetsWithoutEntries;


        #region Accessors
        public void Fill(CharacterInstance unit, Dictionary<string, float> parameters) {
            // A unit without a vehicle arrives as a null vehicle, so nothing is written and any
            // value already in the dictionary stays.
            Fill(unit.Safe()?.Vehicle, parameters, _parameter);
        }

        public void Fill(CharacterInstance unit, Dictionary<string, float> parameters, AudioParameter parameter) {
            Fill(unit.Safe()?.Vehicle, parameters, parameter);
        }


        public void Fill(VehicleInstance vehicle, Dictionary<string, float> parameters) {
            Fill(vehicle, parameters, _parameter);
        }

        public void Fill(VehicleInstance vehicle, Dictionary<string, float> parameters, AudioParameter parameter) {
            if (parameter.IsNull()) {
                parameter = _parameter;
            }

            if (parameter.IsNull() || parameter.Name.IsNullOrEmpty() || vehicle.IsNull() || vehicle.Sheet.IsNull()) {
                return;
            }

            if (!TryGetEntry(vehicle, out Entry entry)) {
                entry = _default;
            }
            parameters[parameter.Name] = entry.value;
        }

        private bool TryGetEntry(VehicleInstance vehicle, out Entry entry) {
            // A sheet listed here always gets the default value, even if _entries also has an
            // entry for it.
            if (_sheetsWithoutEntries.Contains(vehicle.Sheet)) {
                entry = null;
                return false;
            }

            return _entries.TryGetValue(vehicle.Sheet, out entry);
        }
        #endregion

        [Serializable] private class Entry {
            public float value;
            public string label;
        }
    }
}
