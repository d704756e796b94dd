/*
 * For each attack in the context that uses the burst ability and lacks the override ability, sets
 * the attacker's surge to zero through an AddDodgeScope. ResetElement disposes those scopes, which
 * gives the surge back.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class SimulateBurstClearDodgeScope : IPoolable, IDisposable
	{
		private PoolableList<AddDodgeScope> Simulations { get; set; }

		public static SimulateBurstClearDodgeScope Pool(AttackContext attack, Ability burst, Ability overrideBurst)
		{
			var result = StaticPooler<SimulateBurstClearDodgeScope>.Get();

			// The list is created even when attack is null, so reset can always walk and free it.
			result.Simulations = PoolableList<AddDodgeScope>.Pool(out var list);

			if (attack != null)
			{
				using (attack.PoolAttacksWithAbility(burst, out var attacks))
				{
					foreach (var attackSimulation in attacks)
					{
						if (!attackSimulation.HasAbility(overrideBurst))
						{
							// A bonus of minus the current surge brings surge to exactly zero, for
							// example -4 for a surge of 4.
							var scope = AddDodgeScope.Pool(attackSimulation.Attacker, -attackSimulation.Attacker.Surge);
							list.Add(scope);
						}
					}
				}
			}

			return result;
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			foreach (var scope in Simulations.List)
			{
				scope.Dispose();
			}

			Simulations.Free();
			Simulations = null;
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			StaticPooler.Free(this);
		}

		#endregion
	}
}
