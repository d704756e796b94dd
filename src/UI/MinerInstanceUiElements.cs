/*
 * Small views that each mirror one fact about the bound miner instance into the UI: whether it is
 * hovered, whether the attack preview targets it, its health as a bar ratio, a damage preview, its
 * raw health numbers, and whether an instance exists. The hover and target views recompute on
 * setup and whenever their reference or preview notifies. The damage view re-runs its own setup
 * when the preview changes.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
	internal class IsHoveredMinerInstanceView : MinerInstanceUiElement
	{
		[SerializeField] private NodeReference _hoveredNode;
		[SerializeField] private BoolTarget _isHover;

		/// <summary>
		/// The delegate is cached so the same instance is used to register and to unregister.
		/// </summary>
		private Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;
		private Action _onUpdateCallback;

		protected override void AdditionnalRegister(bool toggle)
		{
			base.AdditionnalRegister(toggle);
			_hoveredNode.Register(this, OnUpdateCallback, toggle);
		}

		protected override void SetUp(MinerInstance instance)
		{
			OnUpdate();
		}

		private void OnUpdate()
		{
			var current = Current;
			// A dead miner never counts as hovered, even when its node is under the pointer.
			var isHover = current != null && current.Alive && IsHovered(current);
			_isHover.SafeSetValue(isHover);
		}

		private bool IsHovered(MinerInstance instance)
		{
			// Hovered means the hovered node is exactly the node the miner stands on now.
			var node = _hoveredNode.SafeGetObject();
			if (node == null) return false;
			else return node == instance.CurrentNode;
		}
	}
	
	internal class IsTargetedMinerInstanceView : MinerInstanceUiElement
	{
		[SerializeField] private AttackDamagePreview _attackPreview;
		[SerializeField] private BoolTarget _target;

		private Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;
		private Action _onUpdateCallback;
		
		protected override void AdditionnalRegister(bool toggle)
		{
			base.AdditionnalRegister(toggle);
			_attackPreview.Register(this, OnUpdateCallback, toggle);
		}

		protected override void SetUp(MinerInstance instance)
		{
			OnUpdate();
		}

		private void OnUpdate()
		{
			var current = Current;
			// This uses the same alive guard as hovering; targeting itself comes from the attack
			// preview.
			_target.SafeSetValue(current != null && current.Alive && _attackPreview.IsTarget(current));
		}
	}
	
	internal class MinerHealthbarView : MinerInstanceUiElement
	{
		[SerializeField] private RectTransform _ratioBar;

		protected override void SetUp(MinerInstance instance)
		{
			if (instance == null)
			{
				// With no instance the bar shows at full width.
				_ratioBar.anchorMax = new Vector2(1, 1);
				return;
			}

			// The cast to float avoids integer division. For example, HP 3 of MaxHP 4 gives 0.75,
			// so the bar's right anchor sits at 75% of its parent's width.
			var hp = (float)instance.HP / instance.MaxHP;
			
			_ratioBar.anchorMax = new Vector2(hp, 1);
		}
	}
	
	internal class MinerHealthbarDamageView : MinerInstanceUiElement
	{
		[SerializeField] private AttackDamagePreview _attackPreview;
		[SerializeField] private DamagePreviewView _view;
		
		private Action OnPreviewCallback => _onPreviewCallback ??= OnPreview;
		private Action _onPreviewCallback;
		
		private void OnDestroy()
		{
			// Setup may have left the preview listener attached, so it is removed here.
			Register(false);
		}

		protected override void SetUp(MinerInstance instance)
		{
			// Unregistering first means repeated setups never stack duplicate listeners. The
			// listener is added back only when there is an instance.
			Register(false);
			if (instance == null) 
			{
				_view.Clear();
				return;
			}
			
			Register(true);
			// The out value goes to the view whether or not TryGetDamage succeeds.
			_attackPreview.TryGetDamage(instance, out var target);
			
			_view.Setup(instance.HP, instance.MaxHP, target);
		}
		
		private void Register(bool toggle)
		{
			_attackPreview.Register(this, OnPreviewCallback, toggle);
		}
		
		private void OnPreview()
		{
			// Re-running setup with the current instance reads HP and damage again and
			// re-registers.
			SetUp(Current);
		}
	}
	
	internal class MinerHealthView : MinerInstanceUiElement
	{
		[SerializeField] private IntTarget _health;
		[SerializeField] private IntTarget _maxHealth;

		protected override void SetUp(MinerInstance instance)
		{
			if (instance == null) 
			{ 
				// With no instance the view shows 0 of 0.
				_health.SafeSetValue(0);
				_maxHealth.SafeSetValue(0);
				return;
			}
			
			_health.SafeSetValue(instance.HP);
			_maxHealth.SafeSetValue(instance.MaxHP);
		}
	}
	
	internal class MinerInstanceIsNotNullView : MinerInstanceUiElement
	{
		[SerializeField] private BoolTarget _isNotNull;

		protected override void SetUp(MinerInstance instance)
		{
			_isNotNull.SafeSetValue(instance.IsNotNull());
		}
	}
}
