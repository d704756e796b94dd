/*
 * Deactivates the mines that an attack with the overload ability overloads. For each attack
 * enumerated from the original, the damage computer reports whether it overloads a mine. Each such
 * mine is switched off and feedback is shown at its origin's elevated position, one mine after
 * another.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Props;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "OverloadAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/OverloadAttackPostProcessor")]
    internal class OverloadAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] private OverloadDamageComputer _overloadDamageComputer;
        [SerializeField] private Ability _overload;
        [SerializeField] private string _feedback;

        /// <summary>
        /// Returns true whenever the ability is present, even if no mine ends up overloaded.
        /// </summary>
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (attack.HasAbility(_overload))
            {
                postProcess = PostProcess(attack);
                return true;
            }

            postProcess = null;
            return false;
        }
        
        private IEnumerator PostProcess(AttackContext attack)
        {
            using (attack.EnumerateAttacks(out var attacks))
            {
                foreach (var a in attacks)
                {
                    if (_overloadDamageComputer.Overload(a, out var mine))
                    {
                        mine.DeactivateProp();
                        yield return CharacterFeedback.FeedbackAbility(_feedback, mine.Origin.ElevatedPosition, _overload);
                    }
                }
            }
        }
    }
}
