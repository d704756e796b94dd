using System;
using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// Null-safe calls on an audio player: a missing player or event plays nothing and returns
    /// null.
    /// </summary>
    public static class AudioPlayerExtensions
    {
        public static IAudioEventPlayer SafePlay(this AudioPlayer player, AudioEvent audioEvent)
        {
            return player != null ? player.Play(audioEvent) : null;
        }

        public static IAudioEventPlayer SafePlay(this AudioPlayer player, AudioEvent audioEvent, Vector3 position)
        {
            return player != null ? player.Play(audioEvent, position) : null;
        }

        /// <summary>
        /// Plays the event on the target's transform, after a delay in seconds.
        /// </summary>
        public static IAudioEventPlayer SafePlay(this AudioPlayer player, AudioEvent audioEvent, Component target, float delay = 0)
        {
            if (player == null)
            {
                return null;
            }
            return player.Play(audioEvent, target != null ? target.transform : null, default, delay);
        }

        public static void SafeStop(this AudioPlayer player, AudioEvent audioEvent)
        {
            if (player != null && audioEvent != null)
            {
                player.Stop(audioEvent);
            }
        }

        public static void SafeStop(this AudioPlayer player, IAudioEventPlayer eventPlayer)
        {
            eventPlayer?.Stop();
        }

        /// <summary>
        /// Locks the player until the scope is disposed; without a player the scope does nothing.
        /// </summary>
        public static IDisposable SafeLock(this AudioPlayer player)
        {
            return player != null ? player.Lock() : DisposableDummy.Instance;
        }
    }
}
