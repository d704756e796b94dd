/*
 * Damage computer asset driven by a list of ability configs. For each config whose ability the
 * context has, provided the context's damage reduction is above zero, it adds that config's
 * modifiers and appends its feedback to the hit. Several matching configs stack.
 * TryGetAbilityModifiers lets other code look up the modifiers tied to one ability without a
 * damage context.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(BreakdownComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(BreakdownComputer))]
    public class BreakdownComputer : DamageComputer
    {
        [SerializeField] private List<SAbilityModifiers> _configs;

        [System.Serializable]
        private struct SAbilityModifiers
        {
            [SerializeField] private Ability Ability;
            [SerializeField] private Modifiers Modifiers;
            [SerializeField] private string _feedback;
            
            public bool TryGetModifier(DamageContext context, out Modifiers modifiers)
            {
                // The out value is set even when the check fails, so callers must test the return
                // value before they use it.
                modifiers = Modifiers;
                return context.HasAbility(Ability) && context.DamageReduction > 0;
            }
            
            public bool TryGetModifier(Ability ability, out Modifiers modifiers)
            {
                modifiers = Modifiers;
                return ability == Ability;
            }

            public IEnumerator GetHitPostProcess(DamageContext context)
            {
                return CharacterFeedback.FeedbackAbility(_feedback, context.Attacker, Ability);
            }
        }
        
        protected override void Compute(DamageContext context)
        {
            if (context.Attacker == null)
            {
                return;
            }

            foreach (SAbilityModifiers config in _configs)
            {
                if(config.TryGetModifier(context, out Modifiers modifiers))
                {
                    context.Modifiers.Add(modifiers);
                    context.AppendHit(config.GetHitPostProcess(context));
                }
            }
        }

        internal bool TryGetAbilityModifiers(Ability ability, out Modifiers modifiers)
        {
            // The first config whose ability matches is returned, so a later config with the same
            // ability is never reached.
            foreach (SAbilityModifiers config in _configs)
            {
                if (config.TryGetModifier(ability, out modifiers))
                {
                    return true;
                }
            }

            modifiers = null;
            return false;
        }
    }
}
