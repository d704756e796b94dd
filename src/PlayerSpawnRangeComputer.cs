/*
 * Rebuilds the shared list of player spawn zones at once and returns no coroutine. The same list
 * instance is emptied and published again on each call. With no flow or map, the list is published
 * empty.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
	[CreateAssetMenu(fileName = "PlayerSpawnRangeComputer",
		menuName = "ValleLia/TacticMap/FlowPostProcess/PlayerSpawnRangeComputer")]
	internal class PlayerSpawnRangeComputer : FlowPostProcessor {
		[SerializeField] TacticMapFlowManager _flow;
		[SerializeField] NodeRangeList _playerSpawnRanges;

		protected override bool PostProcess(out IEnumerator postProcess) {
			UpdateNodeRange();
			postProcess = null;
			return false;
		}

		void UpdateNodeRange() {
			List<NodeRange> zones = _playerSpawnRanges.GetValue;
			ClearZones(zones);
			if (_flow == null || _flow.TacticMap == null) {
				_playerSpawnRanges.Set(zones);
				return;
			}

			using (_flow.TacticMap.PoolPlayerSpawns(out List<Node> root)) {
				// Groups the player spawn nodes into connected zones and writes those zones into
				// the reused list.
				FrontierRangeComputer.SplitConnexZones(root, zones);
				_playerSpawnRanges.Set(zones);
			}
		}

		void ClearZones(List<NodeRange> zones) {
			// Empties the list of previous zones before it is refilled, so no stale zone survives
			// a rebuild.
			zones.FreeAndClear();
		}
	}
}
