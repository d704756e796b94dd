/*
 * Gives the configured status to every attacker of an attack, including attackers of its nested
 * attacks. Special actions are skipped. Because the work sits in an iterator, the statuses are
 * added only when the caller iterates the returned enumerator, not when PostProcess returns.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "AnticipationAttackPostProcess", menuName = "ValleLia/TacticMap/AttackPostProcess/AnticipationAttackPostProcess")]
    internal class AnticipationAttackPostProcess : AttackPostProcessor
    {
        [SerializeField] private Ability _anticipation;
        [SerializeField] private Status _anticipationWeapons;
        
        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            if (context.IsSpecialAction)
            {
                postProcess = null;
                return false;
            }
            // Creating the iterator runs none of its body yet.
            postProcess = PostProcess(context);
            return true;
        }

        private IEnumerator PostProcess(AttackContext context)
        {
            // The pooled attacker list is released when the iterator finishes or is disposed.
            using var _ = context.PoolAttackersRecursive(out var attackers);
            foreach (var attacker in attackers)
            {
                attacker.AddStatus(_anticipationWeapons, false);
            }

            yield break;
        }
    }
}
