/*
 * Damage computer asset that turns the attacker's adrenaline surge into a damage bonus. It applies
 * when the context has the burst ability, or has the glass tank ability on a special action. The
 * surge value is passed through the surge modifiers to get a bonus, which is added as a runtime
 * modifier using the configured operation. Large surges also queue a narration pre-process on the
 * attack context. That narration rolls against a probability before asking the narration factory
 * to show a line spoken by the attacker.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Characteristics;
using static Rentetor.ValleLia.Characteristics.ModifierImplementation;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Narration;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(BurstModifierComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(BurstModifierComputer))]
    internal class BurstModifierComputer : DamageComputer
    {
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;
        [SerializeField]
        private Ability _burst;
        [SerializeField]
        private Ability _glassTank;
        [SerializeField]
        private Characteristic _damage;
        [SerializeField]
        private Modifiers _surgeModifiers;
        [SerializeField]
        private EModifierOperation _modifierType;
        [SerializeField]
        private string _feedbackText;
        [SerializeField]
        private int _narrationProbability = 100;
        [SerializeField]
        private int _minimumBonus = 5;
        [SerializeField]
        private CharacterNarrationFactory _narrationFactory;
        [SerializeField]
        private bool _narrationBlocksFlow;
        [SerializeField]
        private CharacterInstanceTextTable _texts;

        protected override void Compute(DamageContext context)
        {
            if (context.HasAbility(_burst) || (context.HasAbility(_glassTank) && context.AttackContext.IsSpecialAction))
            {
                // Burst takes priority when both abilities are present, so the feedback names
                // burst even on a special action.
                Ability ability = context.HasAbility(_burst) ? _burst : _glassTank;
                int surge = _applyAdrenaline.GetSurge(context.Attacker);
                // A surge of zero gives no bonus, no feedback and no narration.
                if (surge == 0)
                {
                    return;
                }

                int bonusValue = _surgeModifiers.GetModifiedValue(_damage, surge);
                RuntimeModifier runtimeModifier = new RuntimeModifier(_damage, _modifierType, bonusValue);
                context.Modifiers.Add(runtimeModifier);
                
                if (!string.IsNullOrWhiteSpace(_feedbackText))
                {
                    context.AppendHit(CharacterFeedback.FeedbackAbility(_feedbackText, context.Attacker, ability));
                }

                // The check is keyed on this asset, so the narration is queued at most once per
                // attack context even if Compute runs again for it. With the default minimum of 5,
                // a surge of 4 still adds damage but triggers no narration.
                if(surge >= _minimumBonus && !context.AttackContext.HasPreProcess(this))
                {
                    context.AttackContext.AppendPreProcess(Narration(context.Attacker), this);
                }
            }
        }

        private IEnumerator Narration(CharacterInstance attacker)
        {
            if (!_narrationProbability.Roll100())
            {
                yield break;
            }
            
            var context = _narrationFactory.GetContext();
            context.speaker = attacker;
            context.blockFlow = _narrationBlocksFlow;
            yield return _narrationFactory.TriggerText(context, _texts);
        }
    }
}
