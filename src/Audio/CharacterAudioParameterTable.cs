/*
 * Writes a per-character float into an audio parameter dictionary, then lets the vehicle table
 * write its own value under the same parameter name. The entry comes from one of three sheet-keyed
 * dictionaries, chosen by the unit's state: a player with the mummy status, a unit riding the
 * slugnoid vehicle, or otherwise the base set. A miss in the mummy or slugnoid set retries the
 * base set. A final miss, or a sheet listed as having no entry, uses the default.
 */
namespace Rentetor.ValleLia.TacticMap.Audio {

    using System;
    using System.Collections.Generic;

    using Rentetor.Tools.Audio;
    using Rentetor.Tools.Generic;


    using Rentetor.ValleLia.Characters;
    using Rentetor.ValleLia.Weapons;
    using Rentetor.ValleLia.Abilities;
    using Rentetor.ValleLia.LevelBuilding;
    using Rentetor.ValleLia.Vehicles;
    using Rentetor.ValleLia.TacticMap.Props;

    using UI;
    using UnityEngine;
    using Status = Rentetor.ValleLia.TacticMap.Status;

    using Sirenix.OdinInspector;
    using Sirenix.Utilities;

    public class CharacterAudioParameterTable : RentetorScriptableObject {
        private enum EType {
            Base, Mummy, Slugnoid
        }

        [SerializeField] private AudioParameter _parameter;

        [SerializeField] private VehicleAudioParameterTable _vehicleAudioParameter;

        [SerializeField] private SerializedDictionary<CharacterSheet, Entry> _entries;
        [SerializeField] private SerializedDictionary<CharacterSheet, Entry> _mummyEntries;
        [SerializeField] private SerializedDictionary<CharacterSheet, Entry> _slugnoidEntries;
        [Header("Default")]
        [SerializeField] private Entry _default;
        [SerializeField] private List<CharacterSheet> _sheetsWithoutEntries;


        [Header("Gameplay")]
        [SerializeField] private Status _mummy;
        [SerializeField] private VehicleSheet _slugnoid;

        #region Accessors
        public void Fill(CharacterInstance unit, Dictionary<string, float> parameters) {
            if (_parameter.IsNull() || _parameter.Name.IsNullOrEmpty() || unit.IsNull()) {
                return;
            }

            if (!TryGetEntry(unit, out Entry entry)) {
                entry = _default;
            }
            parameters[_parameter.Name] = entry.value;

            // This runs after the character value is written. When the unit has a vehicle with a
            // sheet, the vehicle table's value replaces the character's under the same key. With
            // no vehicle, the character value stays.
            _vehicleAudioParameter.Fill(unit, parameters, _parameter);
        }

        private bool TryGetEntry(CharacterInstance unit, out Entry entry) {
            // A null sheet is treated like a sheet with no entry, so Fill writes the default
            // value.
            if (unit.Sheet.IsNull() || _sheetsWithoutEntries.Contains(unit.Sheet)) {
                entry = null;
                return false;
            }


            var dictionary = GetDictionary(unit);
            // Lookup order: the chosen dictionary, then the base dictionary; when the chosen one
            // already is the base, a miss returns false.
            return 
                dictionary.TryGetValue(unit.Sheet, out entry) 
                || (dictionary != _entries
                && _entries.TryGetValue(unit.Sheet, out entry));
        }

        private SerializedDictionary<CharacterSheet, Entry> GetDictionary(CharacterInstance unit) {
            // Mummy is checked first, so a player with the mummy status who also rides the
            // slugnoid still uses the mummy set.
            if (unit.IsPlayer() && unit.HasStatus(_mummy)) {
                return _mummyEntries;
            }
            if (unit.Vehicle.IsNotNull() && unit.Vehicle.Sheet == _slugnoid) {
                return _slugnoidEntries;
            }

            return _entries;
        }
        #endregion

        [Serializable] private class Entry {
            public float value;
            public string label;
        }
    }
}
