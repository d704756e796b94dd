/*
 * Flow post-process step that rebuilds the published list of exit-zone ranges. It frees the old
 * ranges, splits the map's exit zone into connected ranges, and writes the list back. The list is
 * written back even when no map is loaded, so subscribers then receive an empty list.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "ExitZoneRangeComputer" , menuName = "ValleLia/TacticMap/FlowPostProcess/ExitZoneRangeComputer")]
    internal class ExitZoneRangeComputer : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private NodeRangeList _exitZoneRanges;

        /// <summary>
        /// The work finishes synchronously, so no coroutine is handed back.
        /// </summary>
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            UpdateNodeRange();
            postProcess = null;
            return false;
        }

        private void UpdateNodeRange()
        {
            var result = _exitZoneRanges.GetValue;

            ClearZones(result);
            if (_flow == null || _flow.TacticMap == null)
            {
                _exitZoneRanges.Set(result);
                return;
            }

            FrontierRangeComputer.SplitConnexZones(_flow.TacticMap.ExitZone, result);
            _exitZoneRanges.Set(result);
        }

        private void ClearZones(List<NodeRange> zones)
        {
            zones.FreeAndClear();
        }
    }
}
