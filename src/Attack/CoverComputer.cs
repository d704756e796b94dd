/*
 * Determines cover for characters: one method reports the damage reduction of the cover around a
 * character, and Compute attaches covers, with any destructible at their origin, to the attack's
 * targets.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
	[CreateAssetMenu(fileName = "CoverComputer", menuName = "ValleLia/TacticMap/Attack/CoverComputer")]
	public class CoverComputer : AttackComputer
	{
		[SerializeField]
		private System.Collections.Generic.List<Ability> _counterAbilities;

		[SerializeField]
		private Status _shred;

		/// <summary>
		/// Reverses the pooled cover list and returns the first cover holding the character's node,
		/// which is the last one in list order; a missing character or graph, or the shred status,
		/// gives false with zero.
		/// </summary>
		internal bool TryGetCoverDamageReduction(TacticMapGraph graph, CharacterInstance character, out int coverDamageReduction)
		{
			coverDamageReduction = 0;
			if (character.IsNull() || graph == null || character.HasStatus(_shred)) return false;

			var node = character.CurrentNode;
			using (graph.PoolPropModules<Cover>(out var covers))
			{
				covers.Reverse();
				foreach (var cover in covers)
				{
					if (cover.IsCovered(node))
					{
						coverDamageReduction = cover.DamageReduction;
						return true;
					}
				}
			}

			return false;
		}

		protected override void Compute(AttackContext attack)
		{
			using var targets = attack.TargetsContext.GetPoolableTargetList(TargetsContext.ETargetFilter.All);
			using var covers = attack.Graph.PoolPropModules<Cover>();

			// Any counter ability cancels all cover; the pooled lists above are still released by
			// their using declarations.
			if (attack.HasAnyAbility(_counterAbilities))
			{
				return;
			}

			foreach (var cover in covers.List)
			{
				// A cover whose destructible was already killed by earlier attacks is skipped;
				// covers without a destructible always count.
				if (!attack.Graph.TryFindPropModule<Destructible>(cover.Origin, out var d) || !attack.KilledByPreviousAttacks(d))
				{
					foreach (var target in targets)
					{
						if (!target.HasStatus(_shred))
						{
							var node = target.GetNode();
							if (target.TargetType == ETargetType.Character && cover.IsCovered(node))
							{
								if (d != null)
								{
									target.SetDestructible(d);
								}

								target.SetCover(cover);
							}
						}
					}
				}
			}
		}
	}
}
