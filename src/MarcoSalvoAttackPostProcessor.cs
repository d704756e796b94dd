/*
 * After an attack, goes through every attack in the chain. For each non-special attack whose
 * attacker holds the configured status, it calls AddStatus on that attacker with toggle off.
 */
using Rentetor.ValleLia.Pathfinding;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MarcoSalvoAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/MarcoSalvoAttackPostProcessor")]
    internal class MarcoSalvoAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] Status _marcoSalvo = null;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = PostProcess(attack);
            // Always reports work, so a coroutine is returned even when no attacker qualifies.
            return true;
        }

        private IEnumerator PostProcess(AttackContext original)
        {
            using (original.EnumerateAttacks(out List<AttackContext> attacks))
            {
                foreach (var attack in attacks)
                {
                    if (! attack.IsSpecialAction && attack.Attacker.HasStatus(_marcoSalvo))
                    {
                        attack.Attacker.AddStatus(_marcoSalvo, false);
                    }
                }
            }
            // Makes the method an iterator, so the loop runs on the first MoveNext rather than
            // when PostProcess is called.
            yield break;
        }
    }
}
