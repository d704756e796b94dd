/*
 * Adds configured modifiers, and optionally a feedback text, to damage dealt with a given ability
 * against a covered enemy or boss character.
 */
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Abilities;

namespace Rentetor.ValleLia.TacticMap.Damage {
    [CreateAssetMenu(fileName = "SuperShredDamageComputer", menuName = "ValleLia/TacticMap/Damage/" + nameof(SuperShredDamageComputer))]
    internal class SuperShredDamageComputer : DamageComputer {
        [Header("Conditions")]
        [SerializeField] private Ability _ability;

        [Header("Effect")]
        [SerializeField] private Modifiers _modifiers;
        [SerializeField] private string _feedbackText;

        protected override void Compute(DamageContext context) {
            Target target = context.CurrentTarget;
            // The conditions short-circuit in order: the attack must include _ability, the target
            // must be an enemy or boss and also a character, and that character must be covered on
            // the tactic map; character is bound only after TryGetCharacterTarget succeeds.
            if (context.HasAbility(_ability) == false ||
                target.IsEnemyOrBoss() == false ||
                target.TryGetCharacterTarget(out CharacterInstance character) == false ||
                context.TacticMap.IsCovered(character) == false
            ) {
                return;
            }

            context.Modifiers.Add(_modifiers);
            // Blank or whitespace text skips the feedback; otherwise the feedback plays at the
            // target's world position, chained after earlier hits.
            if (!string.IsNullOrWhiteSpace(_feedbackText)) {
                context.AppendHit(CharacterFeedback.FeedbackAbility(_feedbackText, target.WorldPosition, _ability));
            }
        }
    }
}
