/*
 * Whenever it runs, it returns true with the UnitsRangeCache.ComputeCache enumerator as the work
 * for the flow to run.
 */
using System.Collections;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "RecomputeUnitsRangeCacheFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/RecomputeUnitsRangeCacheFlowPostProcessor")]
    internal class RecomputeUnitsRangeCacheFlowPostProcessor : FlowPostProcessor
    {
        /// <summary>
        /// The shared cache asset that ComputeCache recomputes.
        /// </summary>
        [SerializeField] private UnitsRangeCache _unitsRangeCache = default;
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = _unitsRangeCache.ComputeCache();
            return true;
        }
    }
}
