/*
 * Controller for strategic assets, which need no selected unit. The asset comes from a shared
 * reference, and its range, valid targets and target queue live in the shared special action
 * context. Activation fills the range and keeps the nodes that pass IsValid as valid targets;
 * hovering places the context user on the hovered node and previews the effect. A click validates
 * in one step on the old targeting system or through the asset's target queue on the newer one,
 * and validation asks for the next flow state. Right click pops the last queued target, or else
 * clears the selected asset.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	[AddComponentMenu("ValleLia/TacticMap/Controllers/StrategicAssetController")]
	internal class StrategicAssetController : BaseTacticMapController
	{
		[SerializeField]
		private SpecialActionProxyReference _selectedStrategicAsset;

		[SerializeField]
		private SpecialActionContextReference _context;

		[SerializeField]
		private List<SpecialActionPreview> _specificActionViews;

		private SpecialActionProxy StrategicAsset => _selectedStrategicAsset.Object;

		/// <summary>
		/// Lets this controller run with no selected unit.
		/// </summary>
		protected override bool RequireSelectedInstance => false;

		protected override void Activate()
		{
			base.Activate();
			ComputeRange();
			UpdateController(null);
		}

		public override void UpdateController(Node target)
		{
			// The range is drawn before the null check, so the context is redrawn even with no
			// asset selected.
			DrawRange(_context.Object);
			if (StrategicAsset.IsNull())
				return;
			bool targetHasChanged = (target != _context.Object.targetNode);
			if (SetContext(target))
			{
				StrategicAsset.UpdateEffect(_context.Object);
			}
			SAContext.onValueChanged?.Invoke();
			if(targetHasChanged)
			{
				foreach(var item in  _specificActionViews)
				{
					item.DrawSpecialAction(_context.Object, target, _context.Object.validTargets);
				}
			}
		}

		protected override bool CanClick(Node target)
		{
			if (StrategicAsset.IsNull())
				return false;
			// The preview is cleaned before IsValid rewrites the context, and is restored when the
			// click is refused.
			StrategicAsset.CleanUpdateEffect(_context.Object);
			bool isValid = IsValid(target) && _context.Object.validTargets.Contains(target);
			if (false == isValid)
				StrategicAsset.UpdateEffect(_context.Object);
			return isValid;
		}

		protected override void PerformAction(Node target)
		{
			if (StrategicAsset.OldTargettingSystem)
			{
				// Old targeting validates in one click, and only on a node from validTargets.
				if (SetContext(target))
				{
					TryValidate();
				}
				return;
			}
			if(StrategicAsset.TryValidateTarget(_context.Object, target))
			{
				TryValidate();
				return;
			}

			// A target the queue doesn't accept for validation leaves the controller active; range
			// and valid targets are recomputed for the next pick.
			ClearView();
			ResetLatestTarget();
			ComputeAndDrawRange();
		}

		protected override void RightClick()
		{
			// The base right click runs first in every case.
			base.RightClick();
			if (StrategicAsset.IsNotNull() && false == StrategicAsset.OldTargettingSystem && false == _context.Object.EmptyQueue)
			{
				_context.Object.PopTarget();
				ClearView();
				ResetLatestTarget();
				ComputeAndDrawRange();
				return;
			}
			// With nothing to pop, right click drops the asset selection.
			_selectedStrategicAsset.SetObject(null);
		}

		protected override void Deactivate()
		{
			base.Deactivate();
			ClearView();
			SetExtendGraph(null);
			SAContext.onValueChanged?.Invoke();
		}

		private bool SetContext(Node target)
		{
			// The context user is moved onto the target, null included, before any check, so
			// previews and validation are computed from that node.
			_context.Object.user.SetNode(target);
			if (StrategicAsset.OldTargettingSystem)
			{
				if (target == null)
					return false;
				if (false == _context.Object.validTargets.Contains(target))
					return false;
				_context.Object.targetNode = target;
				return true;
			}
			_context.Object.targetNode = target;
			return true;
		}

		private bool IsValid(Node target)
		{
			if (null == StrategicAsset || false == StrategicAsset.LightCheckCanUse(TacticMap, SelectedCharacterInstance))
				return false;
			SetContext(target);
			return StrategicAsset.CanValidate(_context.Object, target);
		}

		private void TryValidate()
		{
			_context.Object.validated = true;
			TryRequestNextState();
		}

		private void ComputeRange()
		{
			SAContext context = _context.Object;
			if (StrategicAsset.IsNull())
			{
				context.Reset();
				return;
			}

			StrategicAsset.FillRange(context);
			// Each IsValid call runs SetContext, so the user's node and the target are overwritten
			// for every node in the range.
			foreach (Node node in context.range)
			{
				if (IsValid(node))
					context.validTargets.Add(node);
			}

			SetExtendGraph(context.ExtendGraph);
		}

		private void ComputeAndDrawRange()
		{
			ComputeRange();
			DrawRange(_context.Object);
		}

		private void DrawRange(SAContext context)
		{
			if (context is not null)
				DrawRange(context.range, context.validTargets);
		}

		private void DrawRange(List<Node> range, List<Node> validTargets)
		{
			_view.DrawSpecialActionRange(range, validTargets);
		}

		private void ClearView()
		{
			_view.Clear();
			foreach (var item in _specificActionViews)
			{
				item.Clear();
			}
		}
	}
}
