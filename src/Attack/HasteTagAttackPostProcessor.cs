/*
 * After an attack, re-adds the haste status to every hit unit that already carries it and gives
 * each attacker bonus movement. The override always returns a coroutine. The coroutine does
 * nothing when no hit unit has haste.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "HasteTagAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/HasteTagAttackPostProcessor")]
    internal class HasteTagAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private Status              _haste;
        [SerializeField]
        private ApplyBonusMovement  _bonusMovement;

        protected override bool PostProcess(AttackContext context, out IEnumerator postProcess)
        {
            postProcess = PostProcess(context);

            return true;
        }

        private IEnumerator PostProcess(AttackContext context)
        {
            using (context.PoolTargetsHitRecursive(out List<Target> targets))
            using (targets.PoolUnits(out List<CharacterInstance> units))
            using (units.PoolUnitsWithStatus(_haste, out List<CharacterInstance> unitsWithStatus))
            using (context.PoolAttackersRecursive(out List<CharacterInstance> attackers))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out var playAnimRoutines))
            {
                // Leaving here still disposes every pooled list opened above.
                if (unitsWithStatus.IsNullOrEmpty())
                    yield break;

                foreach (CharacterInstance unitWithStatus in unitsWithStatus)
                    unitWithStatus.AddStatus(_haste);

                // Each attacker gets a fixed 3 points, and all feedback routines run at once. The
                // wait below keeps the pools alive until every one finishes.
                foreach (CharacterInstance attacker in attackers)
                    CoroutineHelper.StartAndAddRoutine(_bonusMovement.AddBonusMovementFeedback(attacker, 3, _haste), playAnimRoutines);

                yield return CoroutineHelper.WaitForRoutines(playAnimRoutines);
            }
        }
    }
}
