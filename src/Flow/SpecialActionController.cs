/*
 * Player controller for a selected unit's special action. On activation it equips a weapon fit for
 * the action, computes and draws the range, previews the effect under the hovered node, and turns
 * clicks into a validated context before asking for the next flow state. Attack, chained-attack
 * and character-and-node actions hand part of hovering and clicking to sub-controllers, while
 * actions on the newer targeting system queue targets in the shared context. That context holds
 * the range, valid targets, target queue and validated flag, which the views and the next state
 * read. Leaving without validating puts the swapped-out weapon back.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	[AddComponentMenu("ValleLia/TacticMap/Controllers/SpecialActionController")]
	internal class SpecialActionController : BaseTacticMapController
	{
		[SerializeField]
		private AttackController _attackController;

		[SerializeField]
		private SpecialActionProxyReference _selectedAction;

		[SerializeField]
		private SpecialActionContextReference _context;

		[SerializeField]
		private SpecialActionAttackController _specialActionAttackController;

		[SerializeField]
		private SpecialActionChainedAttacksController _specialActionChainedAttacksController;

		[SerializeField]
		private SpecialActionCharacterAndNodeController _specialActionCharacterAndNodeController;

		[SerializeField]
		private AttackDamagePreview _attackPreview;

		[SerializeField]
		private List<SpecialActionPreview> _specificActionViews;

		[SerializeField]
		private UnitsTrackedData _trackedData;
		
		[SerializeField]
		private EquipWeapon _equipWeapon;

		private Action _onSelectedActionChanged;

		private WeaponInstance _unequipped;

		/// <summary>
		/// Cached so that registering and unregistering pass the same delegate instance to Listen.
		/// </summary>
		private Action OnSelectedActionChanged => _onSelectedActionChanged ??= ComputeRange;

		/// <summary>
		/// Null when no unit is selected.
		/// </summary>
		private SpecialActionProxy SpecialAction => SelectedCharacterInstance?.CurrentSpecialAction;

		protected override void AdditionalRegister(bool toggle)
		{
			base.AdditionalRegister(toggle);
			_selectedAction.Listen(this, OnSelectedActionChanged, toggle);
		}

		protected override void UpdateController()
		{
			// Selecting a different unit resets the sub-controllers and recomputes the range for
			// that unit.
			if (SelectedCharacterInstance != _context.Object.user)
				Init();
			base.UpdateController();
		}

		protected override void BeforeUpdate()
		{
			base.BeforeUpdate();
			SAContext context = _context.Object;
			// With no action the type is null and no case matches.
			switch (SpecialAction?.Type)
			{
				case ESpecialActionType.Attack:
					_specialActionAttackController.BeforeUpdate(context);
					break;
				case ESpecialActionType.ChainedAttacks:
					_specialActionChainedAttacksController.BeforeUpdate(context);
					break;
			}
		}

		public override void UpdateController(Node target)
		{
			_attackPreview.Clear();
			if (SpecialAction.IsNull())
				return;

			// Compared before SetTarget below overwrites the context target.
			bool targetHasChanged = target != _context.Object.targetNode;

			switch (SpecialAction.Type)
			{
				case ESpecialActionType.Attack:
					_specialActionAttackController.UpdateController(TacticMap, _view, SelectedCharacterInstance, target);
					break;
				case ESpecialActionType.ChainedAttacks:
					_specialActionChainedAttacksController.UpdateController(TacticMap, _view, SelectedCharacterInstance, target);
					break;
			}

			// A target the context rejects is cleared, so no effect preview remains for a node
			// that can't be targeted.
			if (SetTarget(target))
			{
				_attackPreview.Clear();
				DrawRange(_context.Object);
				SpecialAction.UpdateEffect(_context.Object);
			}
			else
			{
				SetTarget(null);
				DrawRange(_context.Object);
			}

			SAContext.onValueChanged?.Invoke();

			// The per-action views are redrawn only when the hovered node differs from the
			// previous target.
			if (targetHasChanged)
			{
				foreach (var item in _specificActionViews)
				{
					item.DrawSpecialAction(_context.Object, target, _context.Object.validTargets);
				}
			}
		}

		protected override void Activate()
		{
			base.Activate();
			// The weapon that was taken off is kept so that Deactivate can put it back.
			_equipWeapon.TryEquipValidWeapon(SelectedCharacterInstance, SpecialAction, out _unequipped);
			Init();
			// A null target draws the range with no effect preview.
			UpdateController(null);
			SAContext.onValueChanged?.Invoke();
		}

		protected override bool CanClick(Node target)
		{
			if (SpecialAction.Type == ESpecialActionType.Attack)
				return _specialActionAttackController.IsValid(target);

			// The effect preview is cleaned before IsValid, which writes the target into the
			// context, and is restored when the click is refused so that the preview stays on
			// screen.
			SpecialAction.CleanUpdateEffect(_context.Object);
			bool isValid = IsValid(target) && _context.Object.validTargets.Contains(target);
			if (false == isValid)
				SpecialAction.UpdateEffect(_context.Object);
			return isValid;
		}

		private bool IsValid(Node target)
		{
			// Range validity comes from the shared context; this checks that the unit may use the
			// action and that the context accepts the target.
			if(null == SpecialAction || false == SpecialAction.CanUse(_tilemapGraph.Graph, SelectedCharacterInstance, _trackedData))
				return false;

			SetTarget(target);
			return SpecialAction.CanValidate(_context.Object, target);
		}

		protected override void Deactivate()
		{
			// The weapon is put back only when the action was not validated; a validated action
			// keeps the swapped weapon.
			if (_context.HasValue && false == _context.Object.validated && _unequipped.IsNotNull())
				_equipWeapon.Equip(SelectedCharacterInstance, _unequipped);

			_unequipped = null;
			ClearView();
			ClearTargetsCount();
			base.Deactivate();
			SetExtendGraph(null);
			SAContext.onValueChanged?.Invoke();
		}

		protected override void PerformAction(Node target)
		{
			// Newer targeting: each click is offered to the action's target queue. On false the
			// controller stays active and refreshes the view, range and target counter for the
			// next pick; on true it validates.
			if (false == SpecialAction.OldTargettingSystem)
			{
				if (false == SpecialAction.TryValidateTarget(_context.Object, target))
				{
					ClearView();
					ResetLatestTarget();
					ComputeRange();
					SetTargetsCount();
					return;
				}

				TryValidate();
				return;
			}

			switch (SpecialAction.Type)
			{
				case ESpecialActionType.Attack:
					if (false == _specialActionAttackController.TryPerformAction(target))
						return;
					break;
				case ESpecialActionType.ChainedAttacks:
					if (false == _specialActionChainedAttacksController.TryPerformAction(target, _context.Object))
					{
						ClearView();
						ResetLatestTarget();
						return;
					}
					break;
				case ESpecialActionType.CharacterAndNode:
					if (false == _specialActionCharacterAndNodeController.TryPerformAction(target, _context.Object))
					{
						ComputeRange();
						return;
					}
					break;
				default:
					// Other types validate on one click, provided the context accepts the target.
					if(SetTarget(target))
						break;
					return;
			}
			TryValidate();
		}

		protected override void RightClick()
		{
			if (null != SpecialAction)
			{
				// With the newer targeting, right click first undoes the last queued target; only
				// an empty queue falls through to the per-type steps and, after those, the attack
				// controller.
				if (false == SpecialAction.OldTargettingSystem && false == _context.Object.EmptyQueue)
				{
					_context.Object.PopTarget();
					ClearView();
					ResetLatestTarget();
					ComputeRange();
					SetTargetsCount();
					base.RightClick();
					return;
				}
				switch (SpecialAction.Type)
				{
					case ESpecialActionType.ChainedAttacks:
						if (_specialActionChainedAttacksController.RighClick())
						{
							ClearView();
							ResetLatestTarget();
							base.RightClick();
							return;
						}
						break;
					case ESpecialActionType.CharacterAndNode:
						if (_specialActionCharacterAndNodeController.RighClick())
						{
							_context.Object.ResetTargets();
							ClearView();
							ComputeRange();
							base.RightClick();
							return;
						}
						break;
				}
			}
			_attackController.RC();
		}

		private void Init()
		{
			if (null == SpecialAction)
			{
				ClearView();
				return;
			}
			switch (SpecialAction.Type)
			{
				case ESpecialActionType.Attack:
					_specialActionAttackController.Init();
					break;
				case ESpecialActionType.ChainedAttacks:
					_specialActionChainedAttacksController.Init();
					break;
				case ESpecialActionType.CharacterAndNode:
					_specialActionCharacterAndNodeController.Init();
					break;
			}
			// The sub-controllers are reset even when no unit is selected.
			if (null == SelectedCharacterInstance)
			{
				ClearView();
				return;
			}

			SetTargetsCount();
			ComputeRange();
		}

		private void ComputeRange()
		{
			if (SpecialAction.IsNull())
			{
				// With no action, a pooled empty list is passed as both range and valid targets to
				// blank the drawn range.
				using (PoolableList<Node>.Pool(out var range))
					DrawRange(range, range);
				return;
			}

			// The range is computed inside both cache scopes, so ability and area-of-effect caches
			// hold for this computation only.
			using (UnitAbilityCache.ComputeCacheScope(SelectedCharacterInstance))
			{
				using (_attackController.AoeComputer.ComputeCache(SelectedCharacterInstance, TacticMap))
				{
					_context.ComputeRange();
				}
			}
			SAContext context = _context.Object;
			DrawRange(context);
			SetExtendGraph(context.ExtendGraph);
		}

		private bool SetTarget(Node target) => _context.SetTarget(target);

		private void ClearView()
		{
			_view.Clear();
			foreach (var item in _specificActionViews)
			{
				item.Clear();
			}
		}

		private void DrawRange(List<Node> range, List<Node> validTargets)
		{
			// Attack and chained-attack actions draw through their sub-controllers, so no range is
			// drawn here.
			switch (SpecialAction?.Type)
			{
				// Target type is node only
				case ESpecialActionType.Attack:
				case ESpecialActionType.ChainedAttacks:
					return;
				default:
					_view.DrawSpecialActionRange(range, validTargets);
					break;
			}
		}

		private void DrawRange(SAContext context)
		{
			if (context is not null)
				DrawRange(context.range, context.validTargets);
		}

		private void TryValidate()
		{
			_context.Object.validated = true;
			// When the next state can't be requested, the click is undone through RightClick.
			if (false == TryRequestNextState())
			{
				Debug.LogError("SpecialActionController could not requets next state! Are you in the tutorial?");
				RightClick();
			}
		}

		private void SetTargetsCount()
		{
			int count = SpecialAction.RequiredTargets;
			// The counter shows which target is picked next, counting from 1: with none queued and
			// 3 required it reads 1 of 3.
			int current = _context.Object.QueueCount + 1;
			_nodeSelector.SetTargetsCount(current, count);
		}

		private void ClearTargetsCount() => _nodeSelector.SetTargetsCount(0, 0);
	}
}
