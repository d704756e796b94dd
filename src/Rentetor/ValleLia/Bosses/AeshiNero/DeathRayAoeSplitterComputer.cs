/*
 * Trims a death ray's area of effect where it passes through splitters, then recomputes whom it
 * hits. Compute fills the ray's tiles from the attack pattern, removes the tiles beyond each
 * splitter whose origin lies in that area and that the splitter covers, then resets the attack's
 * targets and lets the configured AoeComputer rebuild them from the trimmed list.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Bosses.AeshiNero
{
	[CreateAssetMenu(fileName = "DeathRayAoeSplitterComputer", 
		menuName = "ValleLia/TacticMap/Attack/DeathRayAoeSplitterComputer")]
	public class DeathRayAoeSplitterComputer : AttackComputer
	{
		[SerializeField] private WeaponSheet _deathRayWeapon;
		[SerializeField] private AoeComputer _aoeComputer;
		
        /// <summary>
        /// Any other weapon, a missing weapon or no direction leaves the attack untouched.
        /// </summary>
        protected override void Compute(AttackContext attack)
		{
			if (attack.Weapon.IsNull() || attack.Weapon.Sheet != _deathRayWeapon 
				|| attack.Direction == EDirection.None)
			{
				return;
			}
			using (PoolableList<Node>.Pool(out var aoe))
			{
				attack.AoePatron.FillNodes(attack.Graph.NavigationGraph, attack.Pivot, attack.Direction, aoe);
				using (attack.Graph.PoolPropModules(out List<DeathRaySplitter> splitters))
				{
					foreach (DeathRaySplitter splitter in splitters)
					{
						// checks if the splitter's origin is covered by the computed node
						if (aoe.Contains(splitter.Origin))
						{
							RemoveNodesBehindSplitter(splitter, attack, aoe, attack.Direction);
						}
					}
				}
				// recalculates because the nodes which are covered by the death ray splitter are already calculated
				attack.TargetsContext.Reset();
				_aoeComputer.SetupTargets(attack, aoe);
			}
		}

		/// <summary>
		/// For every splitter tile, checks GetNeighbour for i from 0 to Range.y - 1 (Range.y 3
		/// gives three checks) and removes each neighbour the splitter covers from both the local
		/// list and the attack's AoeContext, keeping the two in step.
		/// </summary>
		private void RemoveNodesBehindSplitter(DeathRaySplitter splitter, AttackContext attack,
			List<Node> aoe, EDirection direction)
		{
			foreach (var node in splitter.Nodes)
			{
				for (int i = 0; i < attack.Range.y; i++)
				{
					var neighbour = TilemapGraphComputer.GetNeighbour(aoe, node, direction, i);
					// the nodes to remove are all covered by the splitter
					if (neighbour != null && splitter.IsCovered(neighbour))
					{
						aoe.Remove(neighbour);
						attack.AoeContext.Nodes.Remove(neighbour);
					}
				}
			}
		}
	}
}
