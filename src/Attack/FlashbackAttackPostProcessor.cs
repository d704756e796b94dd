/*
 * Turns the flashback status into one bonus action after an ordinary attack. Perform returns null
 * when the user is dead or lacks the status, so a null result means nothing to run.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FlashbackAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/FlashbackAttackPostProcessor")]
    class FlashbackAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Status _flashback;
        [SerializeField]
        private ApplyBonusAction _bonusAction;
        [SerializeField]
        private Abilities.Ability _ability;

        public IEnumerator Perform(CharacterInstance user)
        {
            if (!user.Alive || !user.HasStatus(_flashback))
            {
                return null;
            }

            return PerformAndRemove(user);
        }

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            // Special actions never trigger it.
            if (!attack.IsSpecialAction)
            {
                postProcess = Perform(attack.Attacker);
            }
            return postProcess != null;
        }

        private IEnumerator PerformAndRemove(CharacterInstance user)
        {
            // Sets the flashback status with a false flag, then yields the grant of one bonus
            // action tied to that status and ability.
            user.AddStatus(_flashback, false);
            yield return _bonusAction.AddBonusAction(user, 1, _flashback, _ability);
        }
    }
}
