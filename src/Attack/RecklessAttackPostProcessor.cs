/*
 * During a synchronized attack, gives a surge through the adrenaline component to every attacker
 * in the attack tree that has the reckless ability. The override scans attackers only to decide
 * whether a coroutine is needed. That coroutine collects the attackers again, starts one feedback
 * routine per reckless attacker side by side and waits for all of them.
 */
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Helpers.Coroutines;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "RecklessAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/RecklessAttackPostProcessor")]
    internal class RecklessAttackPostProcessor : AttackPostProcessor
    {
        [Header("Guard")]
        [SerializeField] private Abilities.Ability _reckless = default;
        /// <summary>
        /// Amount passed to each surge.
        /// </summary>
        [SerializeField] private int _dodgeBonus = 1;
        [SerializeField] private ApplyAdrenaline _applyAdrenaline = default;
        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            // Attacks that are not part of a sync never trigger this.
            if (attack.IsPartOfSync())
            {
                using (attack.PoolAttackersRecursive(out List<CharacterInstance> attackers))
                {
                    foreach (CharacterInstance unit in attackers)
                    {
                        if (unit.HasAbility(_reckless))
                        {
                            // One reckless attacker is enough to decide. Run pools the attackers
                            // again because this list is released when the using block exits.
                            postProcess = Run(attack);

                            return true;
                        }
                    }
                }
            }

            postProcess = null;

            return false;
        }
        private IEnumerator Run(AttackContext attack)
        {
            using (attack.PoolAttackersRecursive(out List<CharacterInstance> attackers))
            {
                using (PoolableList<WaitForRentetorCoroutine>.Pool(out List<WaitForRentetorCoroutine> waitings))
                {
                    foreach (CharacterInstance unit in attackers)
                    {
                        if (unit.HasAbility(_reckless))
                        {
                            // Routines are started immediately and tracked, so all surges play at
                            // once instead of one after another.
                            CoroutineHelper.StartAndAddRoutine(_applyAdrenaline.AddSurgeFeedback(unit, _dodgeBonus, _reckless), waitings);
                        }
                    }

                    yield return CoroutineHelper.WaitForRoutines(waitings);
                }
            }
        }
    }
}
