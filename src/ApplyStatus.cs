/*
 * Applies and removes statuses on tactic-map units, keeping the tracked unit data and each
 * configured StatusComputer in step with every change. AddStatus and RemoveStatus stamp the change
 * with the flow manager's current turn. Removal can also reward whoever applied the status with a
 * feedback status and animation. The static Apply coroutine puts a status straight on a target,
 * lengthening timed statuses through a bonus table.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{

    [CreateAssetMenu(fileName = "ApplyStatus", menuName = "ValleLia/Statuses/ApplyStatus")]
    public class ApplyStatus : RentetorScriptableObject
    {
        [Header("Requirements")]
        [SerializeField]
        private UnitsTrackedData _unitsData;

        [SerializeField]
        private TacticMapFlowManager _flow;

        [SerializeField]
        private Abilities.Ability _boss;

        [Header("Feedback (Fio)")]
        [SerializeField]
        private SFeedback _feedback;

        [Header("Computers")]
        [SerializeField]
        private List<StatusComputer> _computers;

        /// <summary>
        /// Static and shared by all callers; it is true only while a scope from PreviewModeScope is
        /// open.
        /// </summary>
        public static bool Preview { get; private set; }

        public void AddStatus(CharacterInstance user, CharacterInstance characterInstance, Status status)
        {
            // Units with the boss ability get the status directly on the character, bypassing the
            // tracked data and the computers.
            if(characterInstance.HasAbility(_boss))
            {
                characterInstance.AddStatus(status, false);
                return;
            }

            _unitsData.AddStatus(user, characterInstance, status, _flow.Turns);

            foreach(StatusComputer computers in _computers)
            {
                computers.AddStatus(characterInstance, status);
            }
        }

        public void RemoveStatus(CharacterInstance characterInstance, Status status)
        {
            if(characterInstance.HasStatus(status) is false)
            {
                return;
            }

            // Consuming also reports who applied the status; that applier may be null, which the
            // check below guards.
            _unitsData.ConsumeStatus(characterInstance, status, _flow.Turns, out CharacterInstance applyer);

            foreach(StatusComputer computers in _computers)
            {
                computers.RemoveStatus(characterInstance, status);
            }

            // The removed status must differ from the feedback status, so taking away the reward
            // does not grant it again.
            if(applyer.IsNotNull() && applyer.HasAbility(_feedback.ability) && status != _feedback.status)
            {
                applyer.AddStatus(_feedback.status, 1);
                Rentetor.Helpers.Coroutines.CoroutineHelper.StartCoroutine(CharacterFeedback.FeedbackAbility(_feedback.feedback, applyer, _feedback.ability));
            }
        }

        [Serializable]
        private struct SFeedback
        {
            public Abilities.Ability ability;
            public Status status;
            public string feedback;

        }

        /// <summary>
        /// A duration above zero is lengthened by the user's bonus, so 2 turns with a bonus of 1
        /// give 3. Zero or below adds the status with the true flag only when the target lacks it.
        /// Feedback plays only for a non-empty string.
        /// </summary>
        public static IEnumerator Apply(CharacterInstance user, ApplyStatusDurationBonusTable bonusTable, CharacterInstance target, Status status, int duration, string feedback, Abilities.Ability ability)
        {
            if(duration > 0)
            {
                int bonus = bonusTable.GetDurationBonus(user, status);
                duration += bonus;
                target.AddStatus(user, status, duration);
            }
            else if(target.HasStatus(status) is false)
            {
                target.AddStatus(user, status, true);
            }

            if (feedback.IsNullOrEmpty() is false)
            {
                yield return CharacterFeedback.FeedbackStatus(feedback, target, status);
            }
        }

        public static IDisposable PreviewModeScope()
        {
            return new SPreviewMode(true);
        }

        private struct SPreviewMode : IDisposable
        {
            public SPreviewMode(bool preview)
            {
                Preview = preview;
            }
            /// <summary>
            /// Dispose always sets false instead of restoring the earlier value, so closing a
            /// nested scope also clears the flag for an outer one.
            /// </summary>
            public void Dispose()
            {
                Preview = false;
            }
        }
    }
}
