/*
 * Removes a unit's equipped weapon while a pooled scope is held, and ResetElement brings the
 * weapon back to the removed state it had before.
 */
using System;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class DeactivateWeaponScope : IPoolable, IDisposable
	{
		private WeaponInstance Weapon { get; set; }
		private bool PreviousDeactivated { get; set; }

		public static DeactivateWeaponScope Pool(CharacterInstance unit)
		{
			var result = StaticPooler<DeactivateWeaponScope>.Get();

			if (unit.IsNotNull()
				&& unit.EquippedWeapon.IsNotNull())
			{
				result.Weapon = unit.EquippedWeapon;
				// Records whether the weapon was already removed, so reset restores that earlier
				// state instead of always reactivating.
				result.PreviousDeactivated = result.Weapon.WasRemoved;

				if (!result.Weapon.WasRemoved)
				{
					result.Weapon.Remove();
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
			if (Weapon.IsNotNull())
			{
				// Acts only when the state differs from the recorded one: it reactivates a weapon
				// this scope removed, and removes again one that was removed before.
				if (Weapon.WasRemoved != PreviousDeactivated)
				{
					if (PreviousDeactivated)
					{
						Weapon.Remove();
					}
					else
					{
						Weapon.Reactivate();
					}
				}
			}

			Weapon = null;
			PreviousDeactivated = false;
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
