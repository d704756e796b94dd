/*
 * Grants a unit an ability while a pooled scope is held, and takes it away again in Dispose before
 * the scope goes back to StaticPooler.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap
{
	public class AddTemporaryAbilityScope : IPoolable, IDisposable
	{
		private CharacterInstance Unit { get; set; }
		private Ability TempAbility { get; set; }

		public static AddTemporaryAbilityScope Pool(
			CharacterInstance unit,
			Ability temporaryAbility)
		{
			var result = StaticPooler<AddTemporaryAbilityScope>.Get();

			if (unit.IsNotNull() && temporaryAbility.IsNotNull())
			{
				result.Unit = unit;
				result.TempAbility = temporaryAbility;

				unit.AddAbility(temporaryAbility, true);
			}

			return result;
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			Unit = null;
			TempAbility = null;
		}

		#endregion

		#region IDisposable

		public void Dispose()
		{
			// Removal happens here, not in ResetElement, which only clears the references. If the
			// unit or the ability was null, nothing was granted, so nothing is removed.
			if (Unit.IsNotNull() && TempAbility.IsNotNull())
			{
				Unit.AddAbility(TempAbility, false);
			}

			StaticPooler.Free(this);
		}

		#endregion
	}
}
