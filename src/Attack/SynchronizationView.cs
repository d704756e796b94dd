/*
 * Presents synchronized attacks. A single live instance registers itself in Awake and is reached
 * through the static methods. A static counter, cleared by Reset, numbers the sync attacks: the
 * first plays the trigger sound, later ones play the synced sound, and the portraits alternate
 * between left and right. Enemy attackers are ignored by both static entry points.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.Audio;
using Sirenix.Utilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    class SynchronizationView : MonoBehaviour
    {
        [SerializeField] SynchronizationPostProcessor _synchronization;
        [SerializeField] SynchronizationPortraitView _leftPortrait;
        [SerializeField] SynchronizationPortraitView _rightPortrait;
        
        
        /// <summary>
        /// Set to false on the first sync, so the portraits go right, left, right and so on. Count
        /// 1 is odd, which selects _firstIsLeft (false) and so the right portrait. Count 2 is even,
        /// which selects true and so the left portrait.
        /// </summary>
        bool _firstIsLeft;

        #region audio

        [Header("Audio")]
        [SerializeField] AudioPlayer _audioPlayer;
        [SerializeField] AudioEvent _initialTriggerAttackAudio;
        [SerializeField] AudioEvent _syncedAttackAudio;

        #endregion

        void Awake()
        {
            _instance = this;
        }

        void OnDestroy()
        {
            _instance = null;
        }

        internal void TryAnticipateSync(AttackContext attack)
        {
            // Attacks already part of a sync play immediately. Any other attack plays only if the
            // post-processor anticipates a synchronization.
            if (attack.IsPartOfSync())
            {
                PlaySync(attack);
                return;
            }

            if (_synchronization.TryAnticipateSynchronization(attack))
            {
                PlaySync(attack);
            }
        }

        internal void PlaySync(AttackContext attack)
        {
            // The count rises before the weapon check, so an attack without a weapon still takes a
            // slot and shifts the audio choice and the left/right alternation.
            SyncAttacks++;

            if (GameObjectExtension.IsNull(attack.Weapon))
            {
                return;
            }

            if (SyncAttacks == 1)
            {
                _firstIsLeft = false;
                _audioPlayer.Play(_initialTriggerAttackAudio);
            }
            else
            {
                _audioPlayer.Play(_syncedAttackAudio);
            }

            var view = (SyncAttacks % 2 == 1 ? _firstIsLeft : !_firstIsLeft) ? _leftPortrait : _rightPortrait;

            var sheet = attack.Attacker.Sheet;
            view.Play(sheet);
        }

        internal static void Reset()
        {
            SyncAttacks = 0;
        }

        static SynchronizationView _instance;
        /// <summary>
        /// These statics outlive any one instance and keep counting until Reset is called.
        /// </summary>
        static int SyncAttacks;

        /// <summary>
        /// Anticipation is tried only while no sync attack has played since the last Reset.
        /// </summary>
        internal static void TryAnticipateSynchronization(AttackContext attack)
        {
            if (attack.Attacker.IsEnemy())
            {
                return;
            }

            if (!_instance.SafeIsUnityNull() && SyncAttacks == 0)
            {
                _instance.TryAnticipateSync(attack);
            }
        }

        internal static void PlaySynchronization(AttackContext attack)
        {
            if (!_instance.SafeIsUnityNull() && !attack.Attacker.IsEnemy())
            {
                _instance.PlaySync(attack);
            }
        }
    }
}
