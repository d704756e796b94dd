/*
 * Holds the settings for granting adrenaline to living units with a given ability. Its PostProcess
 * override reports no work and yields no coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "BattleRythmAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/BattleRythmAttackPostProcessor")]
    internal class BattleRythmAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private int _adrenalineGain = 1;
        [SerializeField]
        private Ability _battleRythm;
        [SerializeField]
        private ApplyAdrenaline _applyAdrenaline;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            postProcess = null;
            return false;
        }

        /// <summary>
        /// Plays the adrenaline gain with feedback, one unit at a time, for each living unit on the
        /// attack's graph that has the ability. The pooled unit list is released when the using
        /// block ends, which includes the case where the enumerator is disposed early.
        /// </summary>
        private IEnumerator Perform(AttackContext attack)
        {
            using (attack.Graph.PoolUnitsAliveWithAbility(_battleRythm, out var units))
            {
                foreach (var unit in units)
                {
                    yield return _applyAdrenaline.AddAdrenalineFeedback(unit, _adrenalineGain, _battleRythm);
                }
            }
        }
    }
}
