/*
 * Places a unit on a path's target node and adds the path's surge for a simulation. ResetElement
 * then returns the unit to its original node and removes that surge. Both steps run inside
 * LockUpdateScope.LockUpdate with false. The path-only overload takes the unit from the path's
 * Owner.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap
{
	public class SimulatePathScope : IPoolable, IDisposable
	{
		public CharacterInstance Unit { get; private set; }
		private Node OriginalPosition { get; set; }
		private int Surge { get; set; }

		public static SimulatePathScope Pool(CharacterInstance unit, PathContext path)
		{
			var result = StaticPooler<SimulatePathScope>.Get();

			if (unit.IsNotNull() && path != null && path.Target != null)
			{
				using (LockUpdateScope.LockUpdate(unit, false))
				{
					result.Unit = unit;
					result.OriginalPosition = unit.CurrentNode;

					unit.SimulateNode(path.Target);

					result.Surge = path.Surge;
					unit.AddSurge(result.Surge);
				}
			}
			else
			{
				// A scope without a usable unit, path or target keeps a null Unit, so reset
				// changes nothing.
				result.Unit = null;
			}

			return result;
		}

		public static SimulatePathScope Pool(PathContext path = null)
		{
			return Pool(path?.Owner, path);
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			if (Unit.IsNotNull())
			{
				using (LockUpdateScope.LockUpdate(Unit, false))
				{
					Unit.SimulateNode(OriginalPosition);
					Unit.AddSurge(-Surge);
				}
			}

			Unit = null;
			OriginalPosition = null;
			Surge = 0;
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
