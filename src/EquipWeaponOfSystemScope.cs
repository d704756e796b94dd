/*
 * Temporarily overrides a unit's weapon with one of its own weapons from a requested system, and
 * ResetElement restores the override it replaced. GetWeapon returns the first weapon of that
 * system that can fire. If the equipped weapon already belongs to the system, or no weapon
 * qualifies, no override is made and the scope holds nothing.
 */
using System;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class EquipWeaponOfSystemScope : IPoolable, IDisposable
	{
		private CharacterInstance Unit { get; set; }
		private WeaponInstance PreviousOverride { get; set; }

		public static EquipWeaponOfSystemScope Pool(CharacterInstance unit, WeaponSystem system)
		{
			var result = StaticPooler<EquipWeaponOfSystemScope>.Get();

			var weapon = GetWeapon(unit, system);

			if (unit.IsNotNull()
				&& weapon.IsNotNull())
			{
				result.Unit = unit;
				// OverrideWeapon returns the override it replaces, and reset passes that back in
				// to restore it.
				result.PreviousOverride = unit.OverrideWeapon(weapon, true);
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

		private static WeaponInstance GetWeapon(CharacterInstance agent, WeaponSystem requestedSystem)
		{
			if (agent == null
				|| requestedSystem == null
				|| agent.EquippedWeapon?.Sheet?.System == requestedSystem)
			{
				return null;
			}

			using (PoolableList<WeaponInstance>.Pool(out var weapons))
			{
				agent.FillWeapons(weapons, EWeaponInstanceFilter.All);

				foreach (var weapon in weapons)
				{
					if (weapon.Sheet.System == requestedSystem
						&& weapon.CanFire())
					{
						return weapon;
					}
				}

				return null;
			}
		}
	}
}
