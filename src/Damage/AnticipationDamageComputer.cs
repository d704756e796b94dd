/*
 * Damage computer asset that adds its modifiers when the context has the anticipation ability and
 * the attacker carries the status that matches the attack kind. Special actions need the
 * special-action status, and any other attack needs the weapon status. When the bonus applies and
 * the feedback text is not blank, an ability feedback anchored on the attacker is appended to the
 * hit.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(AnticipationDamageComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(AnticipationDamageComputer))]
    internal class AnticipationDamageComputer : DamageComputer
    {
        [SerializeField, Header("Conditions")]
        private Ability _anticipation;
        [SerializeField]
        private Status _anticipationWeapons;
        [SerializeField] 
        private Status _anticipationSpecialActions;
        [SerializeField, Header("Effect")]
        private Modifiers _modifiers;
        [SerializeField]
        private string _feedbackText;

        protected override void Compute(DamageContext context)
        {
            if (context.HasAbility(_anticipation) && IsValid(context))
            {
                context.Modifiers.Add(_modifiers);
            
                if(!string.IsNullOrWhiteSpace(_feedbackText))
                {
                    context.AppendHit(CharacterFeedback.FeedbackAbility(_feedbackText, context.Attacker, _anticipation));
                }   
            }
        }

        private bool IsValid(DamageContext context)
        {
            if (!context.HasAbility(_anticipation))
            {
                return false;
            }
            
            // Each attack checks only one of the two statuses, so an attacker with only the weapon
            // status gets nothing on a special action.
            return context.AttackContext.IsSpecialAction ? context.Attacker.HasStatus(_anticipationSpecialActions) : context.Attacker.HasStatus(_anticipationWeapons);
        }
    }
}
