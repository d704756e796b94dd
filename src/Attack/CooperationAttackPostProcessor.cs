/*
 * Grants bonus movement to the attacker of a special action that has the cooperation ability and
 * belongs to a sync. If any of the three conditions fails, nothing is scheduled.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "CooperationAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/CooperationAttackPostProcessor")]
    internal class CooperationAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability _cooperation;
        [SerializeField]
        private ApplyBonusMovement _bonusMovement;
        
        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            if (context.IsSpecialAction && context.HasAbility(_cooperation) && context.IsPartOfSync())
            {
                postProcess = PostProcess(context);
                return true;
            }

            postProcess = null;
            return false;
        }

        private IEnumerator PostProcess(AttackContext context)
        {
            // The bonus is a fixed 3 movement points rather than a serialized setting, and the
            // routine from ApplyBonusMovement is passed through unchanged.
            return _bonusMovement.AddBonusMovementFeedback(context.Attacker, 3, _cooperation);
        }
    }
}
