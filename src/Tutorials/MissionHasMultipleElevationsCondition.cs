/*
 * Tutorial condition that holds when the started tactic map spans at least two distinct altitudes.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using System.Collections.Generic;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "MissionHasMultipleElevationsCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/MissionHasMultipleElevationsCondition")]
	internal class MissionHasMultipleElevationsCondition : TutorialCondition
	{
		[SerializeField] private TacticMapFlowManager _flow;

		protected override bool Compute()
		{
			if (_flow.IsNull() || !_flow.HasStarted || _flow.TacticMap == null) return false;

			using (PoolableList<int>.Pool(out List<int> elevations))
			{
				foreach (Node node in _flow.TacticMap.Nodes)
				{
					// Only nodes with an elevation of zero or more count. Altitudes are collected
					// without duplicates, and the scan stops as soon as a second distinct one
					// appears. For example, altitudes 0, 0, 2 return true at the third node.
					if (node.Elevation() >= 0)
					{
						elevations.AddNotNullNoDuplicate(node.GetAltitude());
					}
					if (elevations.Count > 1) return true;
				}
			}

			return false;
		}
	}
}
