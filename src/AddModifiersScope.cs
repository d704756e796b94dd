/*
 * Applies a modifier set to units while a pooled scope is held, and ResetElement removes it again.
 * The single-unit overload wraps the unit in a temporary pooled list and delegates to the list
 * overload. That overload copies the units into the scope's own pooled list, skipping nulls and
 * duplicates. With no units or no modifiers, nothing is applied and no list is held.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using Rentetor.Tools.GUI;

namespace Rentetor.ValleLia.TacticMap
{
	public class AddModifiersScope : IPoolable, IDisposable
	{
		private PoolableList<CharacterInstance> Units { get; set; }
		private Modifiers Modifiers { get; set; }
		private bool CallUpdate { get; set; }

		public static AddModifiersScope Pool(
			CharacterInstance unit,
			Modifiers mods,
			bool callUpdate = false)
		{
			var result = default(AddModifiersScope);

			using (PoolableList<CharacterInstance>.Pool(out var list))
			{
				list.AddNotNullNoDuplicate(unit);
				result = Pool(list, mods, callUpdate);
			}

			return result;
		}

		public static AddModifiersScope Pool(
			List<CharacterInstance> units,
			Modifiers mods,
			bool callUpdate = false)
		{
			var result = StaticPooler<AddModifiersScope>.Get();

			if (!units.IsNullOrEmpty()
				&& !mods.IsNullOrEmpty())
			{
				result.Units = PoolableList<CharacterInstance>.Pool();
				result.Units.List.AddRangeNotNullNoDuplicate(units);
				result.Modifiers = mods;
				result.CallUpdate = callUpdate;
				result.AddModifiers(true);
			}

			return result;
		}

		private void AddModifiers(bool toggle)
		{
			// Also returns early for an unfilled scope whose Modifiers is null, so ResetElement
			// never walks a null Units list.
			if (Modifiers.IsNullOrEmpty())
			{
				return;
			}

			foreach (var unit in Units.List)
			{
				unit.AddModifiers(Modifiers, toggle);

				if (CallUpdate)
				{
					unit.CallUpdateCallback();
				}
			}
		}

		#region IPoolable

		public void Prepare()
		{
		}

		public void ResetElement()
		{
			AddModifiers(false);

			if (Units != null)
			{
				Units.Free();
				Units = null;
			}

			Modifiers = null;
			CallUpdate = false;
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
