/*
 * Gives the attacker adrenaline for each target killed by an attack that uses the configured
 * hand-to-hand ability. Path movement earns nothing from this computer.
 */
using Rentetor.ValleLia.Abilities;
using Sirenix.OdinInspector;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "AdrenalineHandToHandComputer", menuName = "ValleLia/TacticMap/Adrenaline/AdrenalineHandToHandComputer")]
    public class AdrenalineHandToHandComputer : AdrenalineComputer
    {
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private Ability _handToHand;
        
        [ShowIf(nameof(ShowCreateBonus), Animate = false)]
        [SerializeField, InlineEditor(InlineEditorObjectFieldModes.Foldout)] private IntValue _bonusPerKill;
        /// <summary>
        /// Odin shows the _bonusPerKill field only while it is unassigned.
        /// </summary>
        private bool ShowCreateBonus => _bonusPerKill == null;

        public int TotalBonusFactor => _bonusPerKill.GetValue;
        

        /// <summary>
        /// Adds _bonusPerKill points per killed target.
        /// </summary>
        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            // Skips attacks without an attacker or without the hand-to-hand ability. Unlike the
            // kill-with-ability computer, it does not test the factor, so a zero factor still adds
            // a 0 entry.
            if (!attack.Attacker || !attack.HasAbility(_handToHand))
            {
                return;
            }


            var count = attack.TargetsContext.GetTargetsCount(Rentetor.ValleLia.TacticMap.Attack.TargetsContext.ETargetFilter.KilledCharactersOnly);
            // For example, 2 kills with a factor of 5 add 10 to the attacker.
            context.Add(attack.Attacker, count * TotalBonusFactor);
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }
    }
}
