/*
 * Shows short floating texts, with optional icons and sounds, at characters, rooms or world
 * points. Static entry points find the single scene component on demand and do nothing when there
 * is none. Instance calls take an item from the pool, start its show animation as a separate
 * coroutine, play a sound, and then hold the caller for the configured blocking time. The same
 * text within three real-time seconds of the last shown one is dropped. A second path places
 * long-lived items on graph nodes; the caller keeps them in a list and hands them back through
 * ClearStaticFeedbacks.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.Tools;
using Rentetor.Helpers.Coroutines;
using UnityEngine;
using Rentetor.Tools.Audio;
using Rentetor.Tools.Localization;
using System.Collections;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap
{
    public class CharacterFeedback : MonoBehaviour
    {
        #region local types

        /// <summary>
        /// Serializable so the _pooler field below is saved and editable on the component.
        /// </summary>
        [Serializable]
        internal class FeedbackPooler : BehaviourPooler<CharacterFeedbackItem>
        {
            public FeedbackPooler(int count) : base(count)
            {
            }
        }

        #endregion

        #region local constants

        [SerializeField] private AbilitySpriteTable _abilityIconsTable;
        [SerializeField] private StatusSpriteTable _statusIconsTable;
        [SerializeField] private AbilityTextTable _abilityDisplayNameTable;
        [SerializeField] private StatusTextTable _statusDisplayNameTable;
        [SerializeField] private FeedbackPooler _pooler;
        [SerializeField] private CharacterFeedbackConfig _config;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _passiveAbilitySfx;
        [SerializeField] private AudioEvent _genericEffectSfx;
        /// <summary>
        /// Seconds of real time during which a repeat of the last shown text is skipped.
        /// </summary>
        private const float MinimumDelayForSameText = 3;

        #endregion

        #region properties

        /// <summary>
        /// Shared by all calls on this component, so only the most recent text is compared; an
        /// earlier, different text can repeat freely.
        /// </summary>
        private string LatestDisplayedFeedback { get; set; }
        private float LatestDisplayedTime { get; set; }

        #endregion

        #region public methods

        /// <summary>
        /// The icon is whatever the lookup leaves in its out value, and the text is replaced only
        /// when the name table has an entry. Both the ability and status overloads pass the passive
        /// ability sound.
        /// </summary>
        public IEnumerator FeedbackIns(string text, Vector3 worldPosition, Ability ability)
        {
            // Get the icon
            _abilityIconsTable.TryGetValueNoFallback(ability, out var icon);
            
            // Replace the text if a string table is given
            if (_abilityDisplayNameTable.TryGetValue(ability, out var loc))
                text = loc.GetLocalizedString();
            
            return FeedbackIns(text, worldPosition, icon, _passiveAbilitySfx);
        }
        public IEnumerator FeedbackIns(string text, Vector3 worldPosition, Status status)
        {
            // Get the icon
            _statusIconsTable.TryGetValueNoFallback(status, out var icon);
            
            // Replace the text if a string table is given
            if (_statusDisplayNameTable.TryGetValue(status, out var loc))
                text = loc.GetLocalizedString();
            
            return FeedbackIns(text, worldPosition, icon, _passiveAbilitySfx);
        }
        
        
        /// <summary>
        /// Example: 'Stunned' is shown at 10.0 s. A second 'Stunned' at 12.5 s is dropped with no
        /// sound and no wait, while one at 13.2 s is shown. A dropped call leaves the stored time
        /// alone, so the window counts from the last shown text.
        /// </summary>
        public IEnumerator FeedbackIns(string text, Vector3 worldPosition, Sprite icon, AudioEvent audio = null)
        {
            // Check if we should display this feedback
            var time = Time.realtimeSinceStartup;
            if (text == LatestDisplayedFeedback && time - LatestDisplayedTime < MinimumDelayForSameText)
                yield break;

            LatestDisplayedFeedback = text;
            LatestDisplayedTime = time;
            
            // Get the feedback instance and update its values
            var feedback = _pooler.Get();
            var context = FeedbackContext.Pool(text, icon, worldPosition, CameraUtility.main, _pooler, _config);
            
            // Play its animation
            CoroutineHelper.StartCoroutine(feedback.Show(context));

            if (audio.IsNull()) // Set default audio
                audio = _genericEffectSfx;
            
            // Play its associated sound
            _audioPlayer.SafePlay(audio, worldPosition);
            
            // Wait for the world space feedback to be readable
            yield return new RentetorWaitForSeconds(_config.BlockingDuration);
        }

        #region Static Utilities

        /// <summary>
        /// The position comes from the character, or from its vehicle when it has one, plus the
        /// config's vertical offset.
        /// </summary>
        public static IEnumerator Feedback(string text, CharacterInstance instance, Sprite icon = null)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            var worldPosition = feedback.GetPosition(instance);
            
            yield return Feedback(text, worldPosition, icon);
        }

        public static IEnumerator Feedback(string text, Vector3 worldPosition, Sprite icon = null)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            yield return feedback.FeedbackIns(text, worldPosition, icon);
        }
        
        /// <summary>
        /// Localizes before positioning, and the resulting string goes through the same repeat
        /// check as plain text.
        /// </summary>
        public static IEnumerator Feedback(LocalizedStringHandler loc, CharacterInstance instance, Sprite icon = null)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            var text = loc.GetLocalizedString();
            var worldPosition = feedback.GetPosition(instance);
            yield return Feedback(text, worldPosition, icon);
        }

        public static IEnumerator Feedback(LocalizedStringHandler loc, Vector3 worldPosition, Sprite icon = null)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;
            string text = loc.GetLocalizedString();
            yield return feedback.FeedbackIns(text, worldPosition, icon);
        }
        
        /// <summary>
        /// Starts one feedback per character together and waits for all of them; if the component
        /// is missing, it ends before any of them start.
        /// </summary>
        public static IEnumerator Feedback(string text, List<CharacterInstance> instances)
        {
            if (GetInstance().IsNull())
            {
                yield break;
            }

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var instance in instances)
                {
                    CoroutineHelper.StartAndAddRoutine(Feedback(text, instance), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
        public static IEnumerator Feedback(LocalizedStringHandler text, List<CharacterInstance> instances)
        {
            if (GetInstance().IsNull())
            {
                yield break;
            }

            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
            {
                foreach (var instance in instances)
                {
                    CoroutineHelper.StartAndAddRoutine(Feedback(text, instance), routines);
                }

                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }

        /// <summary>
        /// A room is placed at the barycentre of its nodes, with no vertical offset added.
        /// </summary>
        public static IEnumerator Feedback(string text, TacticMapRoom instance)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            var worldPosition = feedback.GetPosition(instance);
            
            yield return Feedback(text, worldPosition);
        }
        
        /// <summary>
        /// Localizes before checking for the component; the string overload it calls does that
        /// check.
        /// </summary>
        public static IEnumerator Feedback(LocalizedStringHandler localizedText, TacticMapRoom instance)
        {
            var text = localizedText.GetLocalizedString();
            yield return Feedback(text, instance);
        }

        /// <summary>
        /// Routes through the instance ability overload, which swaps in the icon and localized name
        /// from the tables.
        /// </summary>
        public static IEnumerator FeedbackAbility(string text, CharacterInstance instance, Ability ability)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            var worldPosition = feedback.GetPosition(instance);
            
            yield return FeedbackAbility(text, worldPosition, ability);
        }

        public static IEnumerator FeedbackAbility(string text, Vector3 worldPosition, Ability ability)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            yield return feedback.FeedbackIns(text, worldPosition, ability);
        }
        
        /// <summary>
        /// Routes through the instance status overload, which swaps in the icon and localized name
        /// from the status tables.
        /// </summary>
        public static IEnumerator FeedbackStatus(string text, CharacterInstance instance, Status status)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            var worldPosition = feedback.GetPosition(instance);
            
            yield return FeedbackStatus(text, worldPosition, status);
        }

        public static IEnumerator FeedbackStatus(string text, Vector3 worldPosition, Status status)
        {
            var feedback = GetInstance();
            if (feedback == null) yield break;

            yield return feedback.FeedbackIns(text, worldPosition, status);
        }
        #endregion
        #endregion
        #region internal constants

        /// <summary>
        /// Uses the vehicle's position when the character rides one, so the text appears over the
        /// vehicle.
        /// </summary>
        private Vector3 GetPosition(CharacterInstance instance)
        {
            return (instance.Vehicle != null ? instance.Vehicle.transform.position : instance.transform.position) + _config.VerticalOffset * Vector3.up;
        }

        /// <summary>
        /// The node list is pooled and lives only inside the using block, so the barycentre is
        /// computed before the block ends.
        /// </summary>
        private Vector3 GetPosition(TacticMapRoom instance)
        {
            using (PoolableList<Node>.Pool(out var nodes))
            {
                instance.FillNodes(nodes);
                return nodes.Barycentre();
            }
        }

        #endregion
        #region Static Functions

        /// <summary>
        /// Each node-to-text entry gets its own pooled item, shown through a non-coroutine Show
        /// overload so it stays up until cleared. An occupied node uses the character's position
        /// with its offset, and an empty node uses the node's elevated position. With no component,
        /// nothing is shown or added to the caller's list.
        /// </summary>
        internal static void GetStaticFeedbacks(TacticMapGraph graph, Dictionary<Node, string> feeds, List<CharacterFeedbackItem> feedbacks)
        {
            CharacterFeedback instance = GetInstance();
            if (instance.IsNull())
            {
                return;
            }

            foreach (var feedback in feeds)
            {
                var feed = instance._pooler.Get();
                Vector3 worldPos;
                
                if (graph.TryFindCharacterOnNode(feedback.Key, out var character))
                {
                    worldPos = instance.GetPosition(character);
                }
                else
                {
                    worldPos = feedback.Key.ElevatedPosition;
                }

                feed.Show(feedback.Value, CameraUtility.main, worldPos);
                feedbacks.Add(feed);
            }
        }

        /// <summary>
        /// If the component is gone, items can't go back to its pool and are only reset; the list
        /// is emptied either way so it can be reused.
        /// </summary>
        internal static void ClearStaticFeedbacks(List<CharacterFeedbackItem> feedbacks)
        {
            CharacterFeedback instance = GetInstance();
            FeedbackPooler pooler = null;
            if (instance.IsNotNull())
            {
                pooler = instance._pooler;
            }
            
            foreach (var item in feedbacks)
            {
                if (pooler != null)
                    pooler.Free(item);
                else
                    item.ResetElement();
            }
            
            feedbacks.Clear();
        }

        /// <summary>
        /// Caches the found component in a static field and searches the scene again whenever the
        /// cache tests as null.
        /// </summary>
        private static CharacterFeedback GetInstance()
        {
            if(_instance.IsNull())
                _instance = FindObjectOfType<CharacterFeedback>();
            return _instance;
        }
        #endregion

        #region Local fields

        /// <summary>
        /// Shared by every static call of this class.
        /// </summary>
        private static CharacterFeedback _instance = null;
        #endregion
    }

}
