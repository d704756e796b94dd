/*
 * Grants status-driven bonuses to electric mine props. Each configured entry pairs a status with
 * modifiers and an optional ability, and when that status is added or removed the matching entries
 * are toggled on every mine on the tactic map. ApplyBonuses sets up one mine from the statuses all
 * player units currently hold, and RestoreBonuses does the same for every mine at once. The status
 * and mine collections are pooled lists, released when their using blocks end.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [CreateAssetMenu(fileName = "ElectricMineBonusesComputer", menuName = "ValleLia/Statuses/ElectricMineBonusesComputer")]
	public class ElectricMineBonusesComputer : StatusComputer
	{
		/// <summary>
		/// One configured bonus. The ability may be left empty, in which case only the modifiers
		/// are toggled.
		/// </summary>
		[Serializable]
		private struct SBonus
		{
			public Status status;
			public Modifiers modifiers;
			public Ability ability;
		}

		[SerializeField] private TacticMapFlowManager _flow;
		[SerializeField] private CharacterParty _playerParty;
		[SerializeField] private List<SBonus> _bonuses;



		/// <summary>
		/// Switches on, for one mine, the bonus of each status currently held by a player party
		/// unit.
		/// </summary>
		public void ApplyBonuses(ElectricMine mine)
		{
			using (PoolAllPlayerStatuses(out List<Status> statuses))
			{
				foreach (Status status in statuses)
				{
					Process(mine, status, true);
				}
			}
		}

		/// <summary>
		/// Re-applies all bonuses to every mine from the statuses player units hold now. The mine
		/// list is rented before the status list and both are released in reverse order.
		/// </summary>
		public void RestoreBonuses()
		{
			using (_flow.TacticMap.PoolPropModules(out List<ElectricMine> mines))
			{
				using (PoolAllPlayerStatuses(out List<Status> statuses))
				{
					foreach (ElectricMine mine in mines)
					{
						foreach (Status status in statuses)
						{
							Process(mine, status, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// The unit argument is not used, so a status change on any unit toggles the bonus on every
		/// mine.
		/// </summary>
		protected override void Add(CharacterInstance unit, Status status)
		{
			Process(status, true);
		}

		protected override void Remove(CharacterInstance unit, Status status)
		{
			Process(status, false);
		}

		/// <summary>
		/// Several entries may share one status, and each match is applied.
		/// </summary>
		private void Process(Status status, bool toggle)
		{
			foreach (SBonus bonus in _bonuses)
			{
				if (status != bonus.status) continue;
				ApplyBonus(bonus, toggle);
			}
		}

		private void Process(ElectricMine mine, Status status, bool toggle)
		{
			foreach (SBonus bonus in _bonuses)
			{
				if (status != bonus.status) continue;
				ApplyBonus(mine, bonus, toggle);
			}
		}

		private void ApplyBonus(SBonus bonus, bool toggle)
		{
			using (_flow.TacticMap.PoolPropModules(out List<ElectricMine> mines))
			{
				foreach (ElectricMine mine in mines)
				{
					ApplyBonus(mine, bonus, toggle);
				}
			}
		}

		/// <summary>
		/// The flag is true when called from Add and false from Remove, so the same call attaches
		/// or detaches the modifiers and ability.
		/// </summary>
		private void ApplyBonus(ElectricMine mine, SBonus bonus, bool toggle)
		{
			mine.AddModifiers(bonus.modifiers, toggle);
			if (bonus.ability.IsNotNull())
			{
				mine.AddAbility(bonus.ability, toggle);
			}
		}

		/// <summary>
		/// Rents a pooled list and fills it with the statuses of every unit in the player party.
		/// The caller must dispose the returned pool, normally through using, to give the list
		/// back.
		/// </summary>
		private PoolableList<Status> PoolAllPlayerStatuses(out List<Status> statuses)
		{
			PoolableList<Status> pool = PoolableList<Status>.Pool(out statuses);

			foreach (CharacterInstance unit in _playerParty.AllInstances)
			{
				unit.FillStatuses(statuses);
			}

			return pool;
		}
	}
}
