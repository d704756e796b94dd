/*
 * Looks up the sound for an interactible prop by its prop tile's name, together with a flag saying
 * whether the sound plays before the animation.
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

    public class InteractibleSfxTable : RentetorScriptableObject, ISerializationCallbackReceiver {
        [SerializeField, HideInInspector] private SerializedDictionary<string, Entry> _entriesByName;

        #region Accessors
        /// <summary>
        /// There is no default entry here. A null interactible, a missing tile or an unknown name
        /// returns false with a null sound and a false flag. A found entry returns true even if its
        /// sound field is empty, so callers can still receive null.
        /// </summary>
        public bool TryGetSfx(Interactible interactible, out AudioEvent sfx, out bool playbeforeAnimation) {
            if (interactible == null || interactible.PropTile.IsNull() || !_entriesByName.TryGetValue(interactible.PropTile.name, out var entry)) {
                sfx = null;
                playbeforeAnimation = false;
                return false;
            }

            sfx = entry.sfx;
            playbeforeAnimation = entry.playBeforeAnimation;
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
            public bool playBeforeAnimation;
        }
    }
}
