/*
 * Damage computer asset that requires the configured ability in the context. It adds its modifiers
 * when the current target's type is in the listed target types, or when the target has any of the
 * listed vulnerable abilities. After that, feedback text that is not blank is shown at the
 * target's world position.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Attack;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(DamageAbilityModifierComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(DamageAbilityModifierComputer))]
    public class DamageAbilityModifierComputer : DamageComputer
    {
        [SerializeField]
        private Ability _ability;
        [SerializeField]
        private Modifiers _modifiers;
        [SerializeField]
        private string _feedbackText;
        [SerializeField]
        private List<ETargetType> _targetType;
        [SerializeField]
        private List<Ability> _vulnerableAbilities;

        protected override void Compute(DamageContext context)
        {
            if (!context.HasAbility(_ability))
            {
                return;
            }

            var target = context.CurrentTarget;

            // Either condition on its own is enough for the modifiers to apply.
            if (_targetType.Contains(target.TargetType) || target.HasAnyAbility(_vulnerableAbilities))
            {
                context.Modifiers.Add(_modifiers);

                if (!string.IsNullOrWhiteSpace(_feedbackText))
                {
                    context.AppendHit(CharacterFeedback.FeedbackAbility(_feedbackText, target.WorldPosition, _ability));
                }
            }
        }
    }
}
