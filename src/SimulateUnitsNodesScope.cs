/*
 * Applies one SimulateUnitNodeScope per dictionary entry and keeps them in a list that
 * ResetElement hands to FreeAndClear.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class SimulateUnitsNodesScope : IPoolable, IDisposable
	{
		/// <summary>
		/// The list is created once per scope object and reused across pool cycles, because reset
		/// only empties it.
		/// </summary>
		private List<SimulateUnitNodeScope> Scopes { get; set; } =
			new List<SimulateUnitNodeScope>(10);

		public static SimulateUnitsNodesScope Pool(Dictionary<CharacterInstance, Node> simulatedPositions)
		{
			var result = StaticPooler<SimulateUnitsNodesScope>.Get();

			if (!simulatedPositions.IsNullOrEmpty())
			{
				foreach (var pair in simulatedPositions)
				{
					var scope = SimulateUnitNodeScope.Pool(pair.Key, pair.Value);
					result.Scopes.Add(scope);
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
			Scopes.FreeAndClear();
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
