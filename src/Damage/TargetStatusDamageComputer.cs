/*
 * Adds configured modifiers to damage against a target that carries _targetStatus, with optional
 * feedback text.
 */
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Characteristics;

namespace Rentetor.ValleLia.TacticMap.Damage {
    [CreateAssetMenu(fileName = "TargetStatusDamageComputer", menuName = "ValleLia/TacticMap/Damage/" + nameof(TargetStatusDamageComputer))]
    internal class TargetStatusDamageComputer : DamageComputer {
        [Header("Condition")]
        [SerializeField] private Status _targetStatus;

        [Header("Effect")]
        [SerializeField] private Modifiers _modifiers;
        [SerializeField] private string _feedbackText;

        protected override void Compute(DamageContext context) {
            if (context.CurrentTarget.HasStatus(_targetStatus)) {
                context.Modifiers.Add(_modifiers);
                // Blank text skips the feedback; otherwise it is shown on the attacker rather than
                // the target, chained after earlier hits.
                if (!string.IsNullOrWhiteSpace(_feedbackText)) {
                    context.AppendHit(CharacterFeedback.FeedbackStatus(_feedbackText, context.Attacker, _targetStatus));
                }
            }
        }
    }
}
