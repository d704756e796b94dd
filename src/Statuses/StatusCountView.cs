/*
 * Shows a number on a status icon for the character that owns the view. For statuses in one list
 * it shows a remaining duration, and for statuses in another it shows a stack count. Registering
 * subscribes to the owner's update callback so the value is recomputed when that character
 * changes. Unregistering drops the subscription.
 */
using Rentetor.ValleLia.TacticMap.UI;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using System;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
	[AddComponentMenu("ValleLia/Statuses/StatusCountView")]
	internal class StatusCountView : StatusUiElement
	{
		[SerializeField] private CharacterInstanceUI _owner;
		[SerializeField] private StatusList _showCount;
		[SerializeField] private StatusList _showTime;
		[SerializeField] private BoolTarget _show;
		[SerializeField] private IntTarget _count;

		private CharacterInstance _registered;

		/// <summary>
		/// Cached so that the same delegate instance is used both to subscribe and to unsubscribe.
		/// </summary>
		private Action _onOwnerChangeCallback;

		private Action OnOwnerChangeCallback => _onOwnerChangeCallback ?? (_onOwnerChangeCallback = OnOwnerChange);

		protected override void AdditionnalRegister(bool register)
		{
			base.AdditionnalRegister(register);
			if (register == false)
			{
				// Detaches from whichever character was registered, even if the owner has changed
				// since.
				_registered?.RegisterUpdateCallback(OnOwnerChangeCallback, false);
				_registered = null;
				return;
			}


			CharacterInstance instance = _owner.GetInstance();
			// Registering again for the same character is skipped, so the callback is never
			// subscribed twice.
			if (instance == _registered)
			{
				return;
			}

			_registered?.RegisterUpdateCallback(OnOwnerChangeCallback, false);
			instance?.RegisterUpdateCallback(OnOwnerChangeCallback, true);
			_registered = instance;

		}

		protected override void SetUp(Status status)
		{
			CharacterInstance owner = _owner.Safe()?.GetInstance();
			// Without an owner or a count, the number is hidden and reset to zero.
			if (owner == null || TryGetCount(owner, status, out int count) == false)
			{
				_show.SafeSetValue(false);
				_count.SafeSetValue(0);
				return;
			}

			_show.SafeSetValue(true);
			_count.SafeSetValue(count);
		}

		private void OnOwnerChange() => SetUp(Current);

		/// <summary>
		/// The time list is checked first, so a status in both lists shows its duration. A duration
		/// shows from 1, but a stack count only from 2, so a single stack hides the number.
		/// </summary>
		private bool TryGetCount(CharacterInstance owner, Status status, out int count)
		{
			if (_showTime.Contains(status))
			{
				return owner.TryGetStatus(status, out count) && count > 0;
			}
			else if (_showCount.Contains(status))
			{
				return owner.TryGetStatusStack(status, out count) && count > 1;
			}

			count = 0;
			return false;
		}
	}
}
