/*
 * Maps a boss's sheet to a single float and writes it into a caller-supplied parameter dictionary,
 * keyed by an audio parameter's name. Fill first resolves which parameter to use. It returns
 * without writing when the parameter, its name, the boss or the boss's sheet is missing. Otherwise
 * it writes the value of the sheet's entry, or of the default entry when there is none.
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

    public class BossAudioParameterTable : RentetorScriptableObject {

        [SerializeField] private AudioParameter _parameter;

        [SerializeField] private SerializedDictionary<BossSheet, Entry> _entries;
        [Header("Default")]
        [SerializeField] private Entry _default;
        [SerializeField] private List<BossSheet> _sheetsWithoutEntries;

        #region Accessors
        public void Fill(BossInstance Boss, Dictionary<string, float> parameters) {
            Fill(Boss, parameters, _parameter);
        }

        /// <summary>
        /// A null parameter falls back to _parameter, so the short overload and this one share the
        /// same checks.
        /// </summary>
        public void Fill(BossInstance Boss, Dictionary<string, float> parameters, AudioParameter parameter) {
            if (parameter.IsNull()) {
                parameter = _parameter;
            }

            if (parameter.IsNull() || parameter.Name.IsNullOrEmpty() || Boss.IsNull() || Boss.Sheet.IsNull()) {
                return;
            }

            if (!TryGetEntry(Boss, out Entry entry)) {
                entry = _default;
            }
            parameters[parameter.Name] = entry.value;
        }

        private bool TryGetEntry(BossInstance Boss, out Entry entry) {
            // A sheet listed here always gets the default value, even if _entries holds an entry
            // for it.
            if (_sheetsWithoutEntries.Contains(Boss.Sheet)) {
                entry = null;
                return false;
            }

            return _entries.TryGetValue(Boss.Sheet, out entry);
        }
        #endregion

        [Serializable] private class Entry {
            public float value;
            public string label;
        }
    }
}
