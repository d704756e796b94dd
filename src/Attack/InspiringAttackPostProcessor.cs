/*
 * Gives the motivation status to each attacker in a chain whose own attack has the inspiring
 * ability and killed at least the required number of enemies or bosses. The override scans the
 * chain only to decide whether any attack qualifies. The coroutine scans it again and applies the
 * status to every qualifying attacker, one after another.
 */
using System.Collections;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "InspiringAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/InspiringAttackPostProcessor")]
    internal class InspiringAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Ability _inspiring;
        [SerializeField]
        private int     _requiredFrags = 1;
        [SerializeField]
        private Status  _motivation;
        [SerializeField]
        private string  _feedback = "Inspiring";


        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            using (attack.EnumerateAttacks(out var attacks))
            {
                foreach (AttackContext attackToEnumerate in attacks)
                {
                    if (IsValid(attackToEnumerate))
                    {
                        postProcess = PostProcess(attack);
                        return true;
                    }
                }
            }

            postProcess = null;
            return false;
        }

        private bool IsValid(AttackContext attack)
        {
            // Kills are counted per attack, not across the chain. Example: with _requiredFrags at
            // 1, an inspiring attack that killed two enemies qualifies. One that killed none does
            // not, even if another attack in the chain scored kills.
            return attack.HasAbility(_inspiring) && 
                   attack.CountEnemiesOrBossKilled() >= _requiredFrags;
        }

        private IEnumerator PostProcess(AttackContext attack)
        {
            using (attack.EnumerateAttacks(out var attacks))
            {
                foreach (AttackContext attackToEnumerate in attacks)
                {
                    if (IsValid(attackToEnumerate))
                    {
                        yield return ApplyStatus.Apply(
                            attackToEnumerate.Attacker, 
                            null, 
                            attackToEnumerate.Attacker, 
                            _motivation, 
                            0, 
                            _feedback,
                            _inspiring);
                    }
                }
            }
        }
    }
}
