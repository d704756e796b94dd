/*
 * Rewards units that have the bombing maniac ability when an attack chain kills at least one enemy
 * or boss. PostProcess counts kills across the attack and its nested attacks, then pools the
 * recursive attackers that have the ability to decide whether to schedule work. The coroutine
 * pools them again, because the lists used for that check are released when PostProcess returns.
 * Each unit that is not an assist gets bonus movement and, if it lacks the bounce status, receives
 * bounce for a set duration.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Path;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenuAttribute(fileName = "BombingManiacAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/BombingManiacAttackPostProcessor")]
    internal class BombingManiacAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private int _bonusMovement = 3;
        [SerializeField]
        private int _bounceDuration = 1;
        [SerializeField]
        private Ability _bombingManiac;
        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private ApplyBonusMovement _applyBonusMovement;
        [SerializeField]
        private Status _bounce;
        [SerializeField]
        private string _statusFeedback = "Bounce";
        [SerializeField]
        private ApplyStatusDurationBonusTable _bonusTable;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            if (attack.CountEnemiesOrBossKilledRecursive() <= 0)
            {
                return false;
            }

            using (attack.PoolAttackersRecursive(out var attackers))
            using (attackers.PoolUnitsWithAbility(_bombingManiac, out var units))
            {
                if (!units.IsNullOrEmpty())
                {
                    postProcess = Perform(attack);
                    return true;
                }
            }

            return false;
        }

        private IEnumerator Perform(AttackContext attack)
        {
            using (attack.PoolAttackersRecursive(out var attackers))
            using (attackers.PoolUnitsWithAbility(_bombingManiac, out var units))
            {
                foreach (var unit in units)
                {
                    // Assist members of the player party are skipped entirely, so they get neither
                    // movement nor status.
                    if (!_playerParty.IsAssist(unit))
                    {
                        yield return _applyBonusMovement.AddBonusMovementFeedback(unit, _bonusMovement, _bombingManiac);

                        if (!unit.HasStatus(_bounce))
                        {
                            // Bounce is applied with the unit as both source and target, and the
                            // duration-bonus table is passed along. A unit that is already
                            // bouncing keeps its current status and is not given a new one.
                            yield return ApplyStatus.Apply(unit, _bonusTable, unit, _bounce, _bounceDuration, _statusFeedback, _bombingManiac);
                        }
                    }
                }
            }
        }
    }
}
