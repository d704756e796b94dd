/*
 * Tutorial condition that holds when the hovered node belongs to an active prop whose tile has at
 * least one of the listed prop modules. A single matching module is enough, and no rect is
 * published.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Tutorials;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
	[CreateAssetMenu(fileName = "HoverPropTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HoverPropTutorialCondition")]
	internal class HoverPropTutorialCondition : TutorialCondition
	{
		[SerializeField] private TacticMapFlowManager _flow;
		[SerializeField] private NodeReference _hoveredNode;
		[SerializeField] private List<PropModuleConfig> _module;

		protected override bool Compute()
		{
			TacticMapGraph map = _flow?.TacticMap;
			Node hovered = _hoveredNode?.Object;
			if (map == null || hovered == null) return false;

			// The pooled list is returned when the block exits, including through the early
			// return.
			using (PoolableList<Prop>.Pool(out List<Prop> props))
			{
				map.FillPropsContainingNode(hovered, props);

				foreach (Prop prop in props)
				{
					if (!prop.Active) continue;

					foreach (PropModuleConfig config in _module)
					{
						MsTile tile = prop.Tile;
						if (tile.IsNotNull() && tile.HasProp(config))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
	}
}
