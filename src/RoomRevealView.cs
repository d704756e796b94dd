/*
 * Plays audio cues when rooms or their units are revealed. Callbacks are registered with
 * RoomReveal in Awake and removed in OnDestroy with the same delegate instances. A room reveal
 * plays the water-effect event when RoomReveal.UseWaterFx is set, or the plain room event
 * otherwise. A unit reveal always plays the enemies event.
 */
using System;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class RoomRevealView : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField]
        private AudioPlayer _player;

        [SerializeField]
        private SEvent _room;

        [SerializeField]
        private SEvent _bigShieeRoom;

        [SerializeField]
        private SEvent _enemies;
        
        #endregion

        #region Private fields

        private Action _onRevealRoomCallback;
        /// <summary>
        /// Cached so the same delegate object is passed to subscribe and unsubscribe, and no new
        /// delegate is allocated per call.
        /// </summary>
        private Action OnRevealRoomCallback { get { return _onRevealRoomCallback ??= OnRevealRoom; } }
        
        private Action _onRevealEnemyCallback;
        private Action OnRevealEnemyCallback { get { return _onRevealEnemyCallback ??= OnRevealEnemy; } }

        #endregion

        #region Unity Methods

        private void Awake()
        {
            Register(toggle: true);
        }

        private void OnDestroy()
        {
            Register(toggle: false);
        }

        #endregion

        #region Org

        /// <summary>
        /// true subscribes both callbacks, false removes them; the callbacks must be unregistered
        /// before the object is gone.
        /// </summary>
        private void Register(bool toggle)
        {
            RoomReveal.ListenReveal(OnRevealRoomCallback, toggle);
            RoomReveal.ListenRevealUnits(OnRevealEnemyCallback, toggle);
        }

        private void Play(SEvent ev)
        {
            // The event's delay is forwarded to the player along with the audio event.
            _player.Play(ev.audioEvent, ev.delay);
        }
        
        #endregion

        #region Subscriptions

        private void OnRevealRoom()
        {
            SEvent ev = RoomReveal.UseWaterFx ? _bigShieeRoom : _room;
            Play(ev);
        }
        
        private void OnRevealEnemy()
        {
            Play(_enemies);
        }

        #endregion

        #region Sub Types

        [Serializable]
        private struct SEvent
        {
            /// <summary>
            /// Audio event paired with its playback delay, set in the inspector.
            /// </summary>
            public AudioEvent audioEvent;
            public float delay;
        }

        #endregion
    }
}
