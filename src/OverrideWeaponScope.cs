/*
 * Sets a given weapon as a unit's override while a pooled scope is held, and ResetElement restores
 * the override that was replaced.
 */
using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class OverrideWeaponScope : IPoolable, IDisposable
	{
		private CharacterInstance Unit { get; set; }
		private WeaponInstance PreviousOverride { get; set; }

		public static OverrideWeaponScope Pool(CharacterInstance unit, WeaponInstance weapon, bool overrideAnim = true)
		{
			var result = StaticPooler<OverrideWeaponScope>.Get();

			if (unit.IsNotNull() && weapon.IsNotNull())
			{
				result.Unit = unit;
				result.PreviousOverride = unit.OverrideWeapon(weapon, overrideAnim);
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
				// Restoring always passes true for the animation flag, whatever overrideAnim was
				// when the override was applied.
				Unit.OverrideWeapon(PreviousOverride, true);
			}

			Unit = null;
			PreviousOverride = null;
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
