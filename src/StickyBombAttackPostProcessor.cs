/*
 * Passes the attack to the configured sticky bomb flow post-processor, whose Achievement call
 * decides both the result and the coroutine.
 */
using Rentetor.ValleLia.Pathfinding;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class StickyBombAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField] StickyBombFlowPostProcessor _stickyBomb = null;

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            return _stickyBomb.Achievement(attack, out postProcess);
        }
    }
}
