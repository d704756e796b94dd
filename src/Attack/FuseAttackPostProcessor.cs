/*
 * Converts kills into surge. When the attack chain killed at least one enemy or boss and any
 * attack in the chain has the ability, the coroutine gives surge with feedback to the attacker of
 * every such attack. The amount is the kill count times the surge per kill, so 3 kills at 1 per
 * kill give 3.
 */
using Sirenix.OdinInspector;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "FuseAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/FuseAttackPostProcessor")]
    class FuseAttackPostProcessor: AttackPostProcessor
    {
        [SerializeField]
        private int _surgePerFrag = 1;
        [SerializeField]
        private Abilities.Ability _ability;
        [SerializeField]
        private bool _requiresFrag = true;
        [SerializeField]
        private Adrenaline.ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (attack.CountEnemiesOrBossKilledRecursive() > 0)
            {
                using (attack.EnumerateAttacks(out var attacks))
                {
                    foreach (var attackInst in attacks)
                    {
                        if (attackInst.HasAbility(_ability))
                        {
                            postProcess = PostProcess(attack);
                            return true;
                        }
                    }
                }
            }

            postProcess = null;
            return false;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            var surgeBonus = attack.CountEnemiesOrBossKilledRecursive() * _surgePerFrag;
            using (attack.EnumerateAttacks(out var attacks))
            {
                foreach (var attackInst in attacks)
                {
                    if (attackInst.HasAbility(_ability))
                    {
                        // Runs once per matching attack, so an attacker behind several matching
                        // attacks is credited each time.
                        yield return _applyAdrenaline.AddSurgeFeedback(attackInst.Attacker, surgeBonus, _ability);
                    }
                }
            }
        }
    }
}
