/*
 * Damage computer asset that adds its modifiers only when the context has the configured ability
 * and the attacker can still move itself. If the feedback text is not blank, it also queues an
 * ability feedback at the current target's world position. In every other case it returns and
 * leaves the context unchanged.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(AllInDamageComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(AllInDamageComputer))]
    internal class AllInDamageComputer : DamageComputer
    {
        [SerializeField, Header("Conditions")]
        private Ability _ability;
        [SerializeField, Header("Effect")]
        private Modifiers _modifiers;
        [SerializeField]
        private string _feedbackText;

        protected override void Compute(DamageContext context)
        {
            if (!context.HasAbility(_ability) || !context.Attacker.CanMoveSelf())
            {
                return;
            }

            var target = context.CurrentTarget;
            
            context.Modifiers.Add(_modifiers);
            
            if(!string.IsNullOrWhiteSpace(_feedbackText))
            {
                context.AppendHit(CharacterFeedback.FeedbackAbility(_feedbackText, target.WorldPosition, _ability));
            }
        }
    }
}
