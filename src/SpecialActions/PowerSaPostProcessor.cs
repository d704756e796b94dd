/*
 * Grants extra power through the adrenaline helper, 1 by default, to a user with the power ability
 * after a special action of any cost.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    [UnityEngine.CreateAssetMenu(fileName = "PowerSaPostProcessor", menuName = "ValleLia/TacticMap/SpecialActionPostProcess/PowerSaPostProcessor")]
    internal class PowerSaPostProcessor : SpecialActionPostProcessor
    {
        [UnityEngine.SerializeField] private int _bonusPower = 1;
        [UnityEngine.SerializeField] private Ability _power;
        [UnityEngine.SerializeField] private ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(SAContext context, out System.Collections.IEnumerator postProcess)
        {
            if (!context.user.HasAbility(_power))
            {
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(context.user);
            return true;
        }

        /// <summary>
        /// This is expression-bodied rather than an iterator, so AddPower is called when the
        /// override sets postProcess, not when the routine is first stepped.
        /// </summary>
        private IEnumerator PostProcess(CharacterInstance user)
            => _applyAdrenaline.AddPower(user, _bonusPower, _power);
    }
}
