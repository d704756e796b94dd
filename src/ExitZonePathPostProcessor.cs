/*
 * Forces the next room to be revealed when a player unit stands on a room exit that leads
 * somewhere.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "ExitZonePathPostProcessor", menuName = nameof(ValleLia) + "/" + nameof(TacticMap) + "/PathPostProcess" + "/" + nameof(ExitZonePathPostProcessor))]
	class ExitZonePathPostProcessor : PathPostProcessor
	{
		[SerializeField] 
		TacticMapFlowManager _flow;

		protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
		{
			postProcess = null;
			// Tests the unit's current node at post-process time. All three checks must pass, and
			// the last one supplies the direction toward the next room.
			if (!path.Owner.IsPlayer() || !path.Graph.HasExit(path.Owner.CurrentNode, out var fromRoom, out var fromDirection)  || !path.Graph.TilemapGraph.HasNextRoomDirection(fromRoom, fromDirection, out EDirection direction))
				return false;
			
			postProcess = _flow.ForceReveal(fromRoom, direction);
			return true;
		}
	}
}
