/*
 * After an attack, lowers the special action costs of attackers that have the configured ability,
 * in proportion to the targets each attack killed. It then plays an ability feedback on that
 * attacker.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "RossiImplantsAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RossiImplantsAttackPostProcessor")]
    internal class RossiImplantsAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] Ability _rossiImplants = null;
        [SerializeField] UnitsTrackedData _unitsData = null;

        [SerializeField] string _feedback = "Takeout";
        /// <summary>
        /// Cost taken off per killed target.
        /// </summary>
        [SerializeField] int _costReduction = 1;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            using (original.PoolTargetsKilledCountPerAttackRecursive(out var dictionary))
            {
                foreach (var kp in dictionary)
                {
                    var attack = kp.Key;
                    // For example, 3 kills with a reduction of 1 gives 3; attacks without kills or
                    // without the ability are skipped.
                    int reduction = kp.Value * _costReduction;
                    if (reduction > 0 && attack.HasAbility(_rossiImplants))
                    {
                        yield return ApplyBonus(attack.Attacker, reduction);
                    }
                }
            }
        }

        private IEnumerator ApplyBonus(CharacterInstance attacker, int reduction)
        {
            using (attacker.PoolSpecialActions(self: true, out var specials))
            {
                foreach (var special in specials)
                {
                    int cost = special.AdrenalineCost(attacker, _unitsData);
                    // Costs never go below zero: a cost of 2 reduced by 3 becomes 0.
                    cost = Mathf.Max(0, cost - reduction);
                    _unitsData.OverrideSpecialActionCost(attacker, special, cost, 1);
                }
                // Feedback plays once per qualifying attack, after every cost of that attacker has
                // been overridden.
                yield return CharacterFeedback.FeedbackAbility(_feedback, attacker, _rossiImplants);
            }
        }
    }
}
