/*
 * Gives bonus movement with feedback, 3 by default, to a user with the enthusiasm ability after a
 * special action of any cost.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Path;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "EnthusiasmSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/EnthusiasmSaPostProcessor")]
    internal class EnthusiasmSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private int _bonusMovement = 3;
        [UnityEngine.SerializeField] private Ability _enthusiasm;
        [UnityEngine.SerializeField] private ApplyBonusMovement _applyBonusMovement;

        protected override bool PostProcess(SAContext context, out IEnumerator postProcess)
        {
            if(!context.user.HasAbility(_enthusiasm))
            {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(context);
            return true;
        }

        /// <summary>
        /// This is not an iterator, so AddBonusMovementFeedback is called as soon as the override
        /// builds postProcess. Only its returned routine is deferred.
        /// </summary>
        private IEnumerator PostProcess(SAContext context)
        {
            return _applyBonusMovement.AddBonusMovementFeedback(context.user, _bonusMovement, _enthusiasm);
        }
    }
}
