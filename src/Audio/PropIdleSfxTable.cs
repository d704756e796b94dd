/*
 * Picks an idle sound, and whether it loops, for a prop. Two dedicated entries, flame and knocking
 * incubator, are tried first in that order. Each entry's prop-type filter decides whether it
 * applies. Otherwise the entry stored under the prop tile's name is used, but only if its filter
 * also accepts the prop.
 */
namespace Rentetor.ValleLia.TacticMap.Audio {
    using Rentetor.Tools.Audio;
    using Rentetor.Tools.Generic;

    using TacticMap.Props;

    using System;
    using UnityEngine;

    using Sirenix.OdinInspector;
    using Sirenix.Utilities;
    using Rentetor.ValleLia.Characters;

    public class PropIdleSfxTable : RentetorScriptableObject, ISerializationCallbackReceiver {
        [SerializeField] private Entry _flame;
        [SerializeField] private Entry _incubatorKnocking;

        [SerializeField, HideInInspector] private SerializedDictionary<string, Entry> _entriesByName;

        #region Accessors
        public bool TryGetSfx(Prop prop, out AudioEvent sfx, out bool loop) {
            sfx = null;
            loop = false;
            if (prop == null) {
                return false;
            }

            // Order matters: if both dedicated entries accept a prop, the flame entry wins. A
            // dedicated entry whose type is Any accepts every prop and skips the name lookup
            // entirely.
            if (_flame.Valid(prop)) {
                sfx = _flame.sfx;
                loop = _flame.loop;
                return true;
            }

            if (_incubatorKnocking.Valid(prop)) {
                sfx = _incubatorKnocking.sfx;
                loop = _incubatorKnocking.loop;
                return true;
            }


            // A name match alone is not enough. An entry whose filter rejects the prop, for
            // example a Geyser entry on a geyser that is not active, makes this return false with
            // no sound.
            if (prop.Tile.IsNull() || !_entriesByName.TryGetValue(prop.Tile.name, out var entry) || !entry.Valid(prop)) {
                return false;
            }

            sfx = entry.sfx;
            loop = entry.loop;
            return true;
        }
        #endregion

        #region Lifecycle
        public void OnBeforeSerialize() {
        }

        public void OnAfterDeserialize() {
        }
        #endregion

        [Serializable] private class Entry {
            public AudioEvent sfx;
            public bool loop;
            public EProp propType;

            /// <summary>
            /// Values outside the listed cases fall into the default branch with Any and accept
            /// every prop. The two incubator cases require opposite values of the incubator's
            /// knocking flag.
            /// </summary>
            public bool Valid(Prop prop) {
                switch (propType) {
                    case EProp.Any: default: return true;
                    case EProp.Flame: return prop.HasModule<Flame>();
                    case EProp.Geyser: return prop.TryGetModule<Geyser>(out var geyser) && geyser.GeyserActive;
                    case EProp.Incubator: return prop.TryGetModule<Incubator>(out var incubator) && incubator.Data.knocking is false;
                    case EProp.IncubatorKnocking: return prop.TryGetModule<Incubator>(out var knockingIncubator) && knockingIncubator.Data.knocking is true;
                }
            }
        }
        private enum EProp {
            Any,
            Flame,
            Geyser,
            Incubator,
            IncubatorKnocking,
        }
    }
}
