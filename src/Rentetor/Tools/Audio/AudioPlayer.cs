using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// Plays audio events: each play is recorded (Played) and logged. There is no sound device;
    /// a play lasts its event's duration. While the player is locked, plays are ignored.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioPlayer", menuName = "Rentetor/Audio/AudioPlayer")]
    public class AudioPlayer : RentetorScriptableObject
    {
        private readonly List<AudioEventPlayer> _played = new List<AudioEventPlayer>();
        private int _locks;

        /// <summary>
        /// Every play since the player was loaded, in order.
        /// </summary>
        public IReadOnlyList<AudioEventPlayer> Played => _played;

        /// <summary>
        /// Plays the event, following a transform or at a position, after a delay in seconds.
        /// Returns null when there is no event or the player is locked.
        /// </summary>
        public IAudioEventPlayer Play(AudioEvent audioEvent, Transform follow = null, Vector3 position = default, float delay = 0, Dictionary<string, float> parameters = null)
        {
            if (audioEvent == null || _locks > 0)
            {
                return null;
            }
            var player = new AudioEventPlayer(audioEvent, follow, position, delay, parameters);
            _played.Add(player);
            Debug.Log($"<color=orange>{name}</color> Play {player}", this);
            return player;
        }

        public IAudioEventPlayer Play(AudioEvent audioEvent, Vector3 position)
        {
            return Play(audioEvent, null, position);
        }

        /// <summary>
        /// Plays the event at the origin after a delay in seconds.
        /// </summary>
        public IAudioEventPlayer Play(AudioEvent audioEvent, float delay)
        {
            return Play(audioEvent, null, default, delay);
        }

        /// <summary>
        /// Plays the event and waits until it ends, at least one frame.
        /// </summary>
        public IEnumerator PlayRoutine(AudioEvent audioEvent, Vector3 position)
        {
            var player = (AudioEventPlayer)Play(audioEvent, position);
            do
            {
                yield return null;
            }
            while (player != null && player.IsPlaying);
        }

        /// <summary>
        /// Stops every play of the event still going on.
        /// </summary>
        public void Stop(AudioEvent audioEvent)
        {
            foreach (AudioEventPlayer player in _played)
            {
                if (player.Event == audioEvent && player.IsPlaying)
                {
                    player.Stop();
                }
            }
        }

        /// <summary>
        /// Mutes the player until the returned scope is disposed; scopes nest.
        /// </summary>
        public IDisposable Lock()
        {
            return new LockScope(this);
        }

        private sealed class LockScope : IDisposable
        {
            private AudioPlayer _player;

            public LockScope(AudioPlayer player)
            {
                _player = player;
                _player._locks++;
            }

            public void Dispose()
            {
                if (_player == null)
                {
                    return;
                }
                _player._locks--;
                _player = null;
            }
        }
    }
}
