/*
 * Drives prop interaction on the tactic map through a shared InteractibleContext. Hovering redraws
 * the view from that context. Clicking sets a target and advances the flow once the context can
 * validate, and right-click pops context layers. With no condition assigned, clicks go to the
 * first sub-interaction that accepts the node. If the component is inactive but its activator can
 * fire, a click that sets a target parks the context and requests the activator's next state;
 * Activate then restores it and replays the click.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	[AddComponentMenu("ValleLia/TacticMap/Controllers/InteractController")]
	internal class InteractController : BaseTacticMapController
	{
		[SerializeField]
		private Values.BoolValueRef _backIfContextEmpty;
		[SerializeField]
		private InteractibleContextReference _context;
		[SerializeField]
		private NodeReference _selectedNode;
		[SerializeField]
		private CanInteractCondition _canInteract;
		[SerializeField]
		private List<InteractController> _subInteractions;
		[SerializeField]
		private PublicStateActivator _interactActivator;
		/// <summary>
		/// Holds a context parked by TryDelayPerform until the next Activate restores and replays
		/// it.
		/// </summary>
		private InteractibleContext _backupContext;

		// --
		public bool TryActivate()
		{
			Init();

			// Done
			return true;
		}
		protected override void Activate()
		{
			base.Activate();
			if (SelectedCharacterInstance == null)
			{
				this.TryRequestNextState();
			}
			if (_backupContext != null)
			{
				_context.SafeSetObject(_backupContext);
				// Read before Init calls Reset on the restored context, so the click can be
				// replayed on this node.
				Node target = _backupContext.SelectedNode;
				_backupContext = null;
				Init();
				PerformAction(target);
				UpdateController(target);
				return;
			}

			UpdateController(null);
			Init();
		}
		public override void UpdateController(Node target)
		{
			TryInit();
			_view.Draw(target, _context.SafeGetObject());
		}
		public void Clear()
		{
			Init(null);
		}

		// --
		protected override bool CanClick(Node target)
		{
			if (_canInteract != null)
			{
				return _canInteract.IsValid(target);
			}
			// Without a condition, the node is clickable if any sub-interaction accepts it; an
			// empty list gives false.
			foreach (var interact in _subInteractions)
			{
				if (interact.CanClick(target))
				{
					return true;
				}
			}
			return false;
		}
		protected override void PerformAction(Node target)
		{
			if (TryDelayPerform(target))
			{
				return;
			}
			if (_canInteract.IsNull())
			{
				foreach (var interact in _subInteractions)
				{
					if (interact.CanClick(target))
					{
						interact.PerformAction(target);
						return;
					}
				}
				return;
			}
			_selectedNode.SafeSetObject(target);
			// Success means the target was set and the context can validate, so the flow moves on.
			// Otherwise the view is redrawn, and a newly set target makes the camera frame the
			// context's valid targets.
			if (TryValidateSelection(target, out bool setTarget))
			{
				_view.Clear();
				this.TryRequestNextState();
				return;
			}
			var context = _context.Object;
			_view.Draw(target, context);
			if (setTarget && !context.ValidTargets.IsNullOrEmpty())
			{
				_camera.FocusTargetsAsync(context.ValidTargets);
			}
		}
		protected override void RightClick()
		{
			base.RightClick();
			bool targetWasReset;
			bool previousContextExisted = _context.SafeGetObject().Pop(out targetWasReset);
			_view.Clear();
			// Stay while an earlier context layer remains, unless popping reset the target and
			// _backIfContextEmpty is set; with no earlier layer, always leave.
			if (previousContextExisted && (targetWasReset == false || this._backIfContextEmpty == false))
			{
				return;
			}
			this.TryRequestNextState();
		}
		private void TryInit()
		{
			var context = _context.SafeGetObject();
			var user = _selectedCharacterInstance.SafeGetObject();
			// The context is kept while it already belongs to the selected character; otherwise it
			// is rebuilt for that user, which also creates a missing one.
			if (user.IsNotNull() && user == context?.User)
			{
				return;
			}
			Init(user);
		}
		private void Init()
		{
			var user = _selectedCharacterInstance.SafeGetObject();
			Init(user);
		}
		private void Init(CharacterInstance user)
		{
			var context = _context.SafeGetObject();
			if (context == null)
			{
				context = new();
				_context.SafeSetObject(context);
			}
			else
			{
				context.Reset();
			}
			context.TacticMap = _tilemapGraph.Graph;
			context.User = user;
			context.Camera = _camera;
		}
		public bool TryValidateSelection(Node target, out bool setTarget)
		{
			TryInit();
			var context = _context.SafeGetObject();
			var user = context?.User;
			setTarget = false;
			if (target is null || user.IsNull())
			{
				return false;
			}
			// For the first target only, an Interactible prop needs the user's node within the
			// range passed as (0, 1) around it; the pooled list is released when the scope ends.
			if (context.SelectedNode is null && context.TacticMap.TryFindPropModule<Interactible>(target, out var interactible))
			{
				using var poolScope = PoolableList<Node>.Pool(out var nodesInRange);
				context.TacticMap.FillNodesInRange(target, new(0, 1), false, nodesInRange);
				if (!nodesInRange.Contains(user.CurrentNode))
				{
					return false;
				}
			}
			setTarget = context.TrySetTarget(target);
			return setTarget && context.CanValidate();
		}

		// --
		private bool CanBeActivate()
		{
			return _interactActivator.IsNotNull() && _interactActivator.CanActivate;
		}
		private bool TryDelayPerform(Node target)
		{
			if (this.isActiveAndEnabled || CanBeActivate() == false)
			{
				return false;
			}
			// A successful validation always sets the target, so this bails out only when no
			// target was set.
			if (!TryValidateSelection(target, out bool setTarget) && !setTarget)
			{
				return false;
			}
			_backupContext = _context.SafeGetObject();
			_context.SafeSetObject();
			_interactActivator.RequestNextState();
			return true;
		}
	}
}
