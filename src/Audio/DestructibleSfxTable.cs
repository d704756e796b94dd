/*
 * Chooses the hit or death sound for an attack target that carries a destructible, keyed by the
 * name of the destructible's prop tile. A missing tile or an unknown name uses the default entry.
 * When the chosen entry has no sound for the requested case, the default's sound for that case
 * fills in.
 */
namespace Rentetor.ValleLia.TacticMap.Audio {
    using Rentetor.ValleLia.LevelBuilding;
    using Rentetor.Tools.Audio;
    using Rentetor.Tools.Generic;
    using Sirenix.OdinInspector;
    using System;
    using TacticMap.Attack;
    using UnityEngine;

    public class DestructibleSfxTable : RentetorScriptableObject, ISerializationCallbackReceiver {
        [SerializeField] private PropModuleConfig _destructibleProp;
        [SerializeField] private Entry _default;
        [SerializeField, HideInInspector] private SerializedDictionary<string, Entry> _entriesByName;

        #region Accessors
        public bool TryGetSfx(Target target, bool killed, out AudioEvent sfx) {
            if (target.Destructible == null) {
                sfx = null;
                return false;
            }

            if (target.Destructible.PropTile.IsNull() || !_entriesByName.TryGetValue(target.Destructible.PropTile.name, out var entry)) {
                entry = _default;
            }
            // Example: an entry with a hit sound but no death sound yields its own hit when killed
            // is false, and the default's death when killed is true. False comes back only if the
            // default also lacks that sound.
            sfx = killed ? entry.death : entry.hit;

            if (sfx.IsNull()) {
                sfx = killed ? _default.death : _default.hit;
            }

            return sfx.IsNotNull();
        }
        #endregion

        #region Lifecycle
        public void OnBeforeSerialize() {
        }

        public void OnAfterDeserialize() {
        }
        #endregion

        [Serializable] private class Entry {
            public AudioEvent hit;
            public AudioEvent death;
        }
    }
}
