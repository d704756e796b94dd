/*
 * Takes a pooled config from the given one and adds each bonus ability whose required ability the
 * owner has. With a null owner, the pooled config gets no bonuses.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;

namespace Rentetor.ValleLia.TacticMap
{
	public class InvokedAssistBonusAbilities : RentetorScriptableObject
	{
		[Serializable]
		private class Entry
		{
			public Ability ownerRequiredAbility;
			public Ability invokedBonusAbility;
		}

		[UnityEngine.SerializeField] private List<Entry> _entries;

		public CharacterMissionConfig PoolConfig(CharacterInstance owner, CharacterMissionConfig config)
		{
			var result = config.Pool();

			if (owner.IsNotNull())
			{
				foreach (var entry in _entries)
				{
					if (owner.HasAbility(entry.ownerRequiredAbility))
					{
						// Nulls and duplicates are skipped, so two entries that share a bonus add
						// it only once.
						result.abilities.AddNotNullNoDuplicate(entry.invokedBonusAbility);
					}
				}
			}

			return result;
		}
	}
}
