/*
 * Shifts a unit's surge by a bonus while a pooled scope is held, never taking it below zero, and
 * ResetElement removes exactly the amount that was added.
 */
using System;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	public class AddDodgeScope : IPoolable, IDisposable
	{
		private CharacterInstance Unit { get; set; }
		private int Delta { get; set; }

		public static AddDodgeScope Pool(CharacterInstance unit, int bonus)
		{
			var result = StaticPooler<AddDodgeScope>.Get();

			if (unit.IsNotNull())
			{
				result.Unit = unit;

				var totalSurge = unit.Surge + bonus;
				totalSurge = Mathf.Max(totalSurge, 0);

				// Stores the clamped change, not the raw bonus: surge 3 with bonus -5 clamps to 0,
				// so Delta is -3 and reset adds 3 back.
				result.Delta = totalSurge - unit.Surge;

				unit.AddSurge(result.Delta);
			}

			return result;
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			if (Unit.IsNotNull())
			{
				Unit.AddSurge(-Delta);
			}

			Unit = null;
			Delta = 0;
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
