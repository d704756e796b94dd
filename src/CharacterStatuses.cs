/*
 * Tracks the statuses on one character and tells _applyStatus about each add and removal. Every
 * status goes into a main list, which may hold the same status more than once. Statuses added with
 * a duration also get a TimeLimitedStatus entry that holds the turns left. Remove drops one
 * occurrence from the main list and the first matching timed entry. Both lists are created lazily,
 * so read methods use the backing fields and treat null as empty.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	public class CharacterStatuses : MonoBehaviour
	{
		/// <summary>
		/// Reported as turns left when a status has no timed entry, and used for untimed statuses
		/// in FillStatuses.
		/// </summary>
		private const int NO_LIMITED_TIME_STATUS = -1;

		[SerializeField] private ApplyStatus _applyStatus;
		
		[SerializeField] private CharacterInstance _characterInstance;
		
		private List<TimeLimitedStatus> _timeLimitedStatuses;
		private List<TimeLimitedStatus> TimeLimitedStatuses => _timeLimitedStatuses ??= new List<TimeLimitedStatus>();
		
		private List<Status> _statuses;
		private List<Status> Statuses => _statuses ??= new List<Status>();
		
		public IReadOnlyCollection<Status> AllStatuses => Statuses;
		
		public void SetCharacter(CharacterInstance character)
		{
			_characterInstance = character;
		}

		/// <summary>
		/// There is no duplicate check: adding the same status twice makes TryGetStatusCount report
		/// 2, and it then needs two Remove calls.
		/// </summary>
		public void Add(CharacterInstance user, Status status)
		{
			Statuses.Add(status);
			_applyStatus.AddStatus(user, _characterInstance, status);
		}

		public void Remove(Status status)
		{
			RemoveFromMainList(status);
			RemoveTimeLimited(status);
		}
		
		/// <summary>
		/// The timed entry is stored before Add runs, so the status ends up in both lists.
		/// </summary>
		public void Add(CharacterInstance user, Status status, int durationInTurns)
		{
			var timeLimitedStatus = new TimeLimitedStatus(status, durationInTurns);
			TimeLimitedStatuses.Add(timeLimitedStatus);
			Add(user, timeLimitedStatus.status);
		}

		public bool HasStatus(Status status)
		{
			return _statuses?.Contains(status) ?? false;
		}

		public bool TryGetStatusCount(Status status, out int count)
		{
			count = _statuses.SafeCount(status);
			return count > 0;
		}

		public bool TryGetLimitedTimeStatus(Status status, out int turnsLeft)
		{
			if (_timeLimitedStatuses.IsNullOrEmpty())
			{
				turnsLeft = NO_LIMITED_TIME_STATUS;
				return false;
			}
			
			// Scanning from the end returns the most recently added entry when a status was given
			// a duration more than once.
			for (int index = _timeLimitedStatuses.Count - 1; index >= 0; index--)
			{
				var timeLimitedStatus = _timeLimitedStatuses[index];
				if (timeLimitedStatus.status != status) continue;
				turnsLeft = timeLimitedStatus.turnsLeft;
				return true;
			}

			turnsLeft = NO_LIMITED_TIME_STATUS;
			return false;
		}
		
		/// <summary>
		/// Applies to every timed entry of the status. A duration of zero or less removes each such
		/// entry and one main-list occurrence per entry. Otherwise turnsLeft is rewritten in place,
		/// which works because TimeLimitedStatus is a class.
		/// </summary>
		public void OverrideLimitedTimeStatus(Status status, int durationInTurns)
		{
			var statuses = TimeLimitedStatuses;
			for (int index = statuses.Count - 1; index >= 0; index--)
			{
				var timeLimitedStatus = statuses[index];
				if (timeLimitedStatus.status != status) continue;
				if (durationInTurns <= 0)
				{
					statuses.RemoveAt(index);
					RemoveFromMainList(status);
					continue;
				}

				timeLimitedStatus.turnsLeft = durationInTurns;
			}
		}
		
		/// <summary>
		/// Untimed statuses are written as -1 first; timed entries then overwrite them with their
		/// turns left, so a status in both lists reports its duration. Keys already in the
		/// dictionary are overwritten, not cleared.
		/// </summary>
		public void FillStatuses(Dictionary<Status, int> statuses)
		{
			if (!_statuses.IsNullOrEmpty())
			{
				foreach (var status in _statuses)
					statuses[status] = NO_LIMITED_TIME_STATUS;
			}

			if (_timeLimitedStatuses.IsNullOrEmpty()) return;
			
			foreach (var timeLimitedStatus in _timeLimitedStatuses)
				statuses[timeLimitedStatus.status] = timeLimitedStatus.turnsLeft;
		}

		public void FillStatuses(List<Status> statuses)
		{
			statuses.AddRangeNotNullNoDuplicate(_statuses);

			if (_timeLimitedStatuses.IsNullOrEmpty()) return;

			foreach (var timeLimitedStatus in _timeLimitedStatuses)
				statuses.AddNotNullNoDuplicate(timeLimitedStatus.status);
		}

		/// <summary>
		/// Empties both lists before calling Remove for each collected status, so
		/// _applyStatus.RemoveStatus runs for each one while the lists are already empty.
		/// </summary>
		public void Clear()
		{
			using (Statuses.Pool(out List<Status> statusesToRemove))
			{
				foreach (var timeLimitedStatus in TimeLimitedStatuses)
					statusesToRemove.AddNotNullNoDuplicate(timeLimitedStatus.status);
				statusesToRemove.AddRangeNotNullNoDuplicate(statusesToRemove);
				
				TimeLimitedStatuses.Clear();
				Statuses.Clear();
				
				foreach (var status in statusesToRemove)
				{
					Remove(status);
					Statuses.Remove(status);
				}
			}
		}
		
		private void RemoveFromMainList(Status status)
		{
			_applyStatus.RemoveStatus(_characterInstance, status);
			_statuses?.Remove(status);
		}

		private void RemoveTimeLimited(Status status)
		{
			if (_timeLimitedStatuses.IsNullOrEmpty()) return;

			// Removes only the first matching timed entry, then returns.
			using (_timeLimitedStatuses.Pool(out List<TimeLimitedStatus> statuses))
			{
				foreach (var timeLimitedStatus in statuses)
				{
					if (timeLimitedStatus.status != status) continue;
					_timeLimitedStatuses.Remove(timeLimitedStatus);
					return;
				}
			}
		}
		
		private class TimeLimitedStatus
		{
			public Status status;
			public int turnsLeft;
			
			public TimeLimitedStatus(Status status, int durationInTurns)
			{
				this.status = status;
				this.turnsLeft = durationInTurns;
			}
		}
	}
}
