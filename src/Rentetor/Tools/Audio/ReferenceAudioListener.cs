/*
 * Plays the audio event at this object each time the watched reference reports a change while it
 * holds a value, using parameters a subclass fills in SetupParameters. The component listens only
 * while it is enabled.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// Plays an audio event each time the reference it listens to gets an object, with the
    /// parameters SetupParameters fills.
    /// </summary>
    [AddComponentMenu("Rentetor/Audio/ReferenceAudioListener")]
    public class ReferenceAudioListener : MonoBehaviour
    {
        [SerializeField] protected Reference _reference;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _audioEvent;

        private Action _onReferenceChanged;
        /// <summary>
        /// Created once and reused, so each enable and disable passes the same delegate without
        /// allocating a new one.
        /// </summary>
        private Action OnReferenceChangedCallback => _onReferenceChanged ??= OnReferenceChanged;

        private void OnEnable()
        {
            _reference.Listen(this, OnReferenceChangedCallback, true);
        }

        private void OnDisable()
        {
            _reference.Listen(this, OnReferenceChangedCallback, false);
        }

        protected virtual void SetupParameters(Dictionary<string, float> sfxParams)
        {
        }

        private void OnReferenceChanged()
        {
            if (_audioPlayer == null || !_reference.HasValue)
            {
                return;
            }
            // The dictionary is borrowed from a pool and given back when this block ends, so
            // nothing should keep it after Play.
            using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> parameters))
            {
                SetupParameters(parameters);
                _audioPlayer.Play(_audioEvent, transform, parameters: parameters);
            }
        }
    }
}
