/*
 * Places a unit on a simulated node while a pooled scope is held, and ResetElement returns it to
 * the node recorded when the scope was taken.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class SimulateUnitNodeScope : IPoolable, IDisposable
	{
		private CharacterInstance Unit { get; set; }
		private Node OriginalPosition { get; set; }

		public static SimulateUnitNodeScope Pool(CharacterInstance unit, Node simulatedPosition)
		{
			var result = StaticPooler<SimulateUnitNodeScope>.Get();

			if (unit.IsNotNull())
			{
				result.Unit = unit;
				result.OriginalPosition = unit.CurrentNode;
				unit.SimulateNode(simulatedPosition);
			}

			return result;
		}

		public static IDisposable SafePool(CharacterInstance unit, Node simulatedPosition)
		{
			if (unit.IsNotNull()
				&& (object)unit.CurrentNode != simulatedPosition)
			{
				return Pool(unit, simulatedPosition);
			}

			return DisposableDummy.Instance;
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			if (Unit.IsNotNull())
			{
				Unit.SimulateNode(OriginalPosition);
			}

			Unit = null;
			OriginalPosition = null;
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
