/*
 * Shows and confirms the selected character's movement path to the hovered node, keeping it in a
 * shared path reference. Paths come from the units range cache when it has an entry for the
 * character, and each cached path is checked against the cached walkability and recomputed on
 * mismatch. Without an entry, the graph builds the path. The path factory cache is reset on
 * Activate and Deactivate. The selected action and weapon are cleared on Activate and when
 * right-click cancels a movement.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.TacticMap.Weapons;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	[AddComponentMenu("ValleLia/TacticMap/Controllers/MovementController")]
	internal class MovementController : BaseTacticMapController
	{
		[SerializeField]
		private PathFactory _pathFactory;
		[SerializeField]
		private SpecialActionProxyReference _selectedAction;
		[SerializeField]
		private WeaponInstanceReference _selectedWeapon;
		[SerializeField]
		private bool _setHoveredEnemyRangeAsNodesOfInterest;
		[SerializeField]
		private UnitsRangeCache _unitsRangeCache;
		[SerializeField]
		private PathContextReference _pathReference;
		/// <summary>
		/// Last target drawn; UpdateController skips a repeat of it unless AlwaysUpdate returns
		/// true.
		/// </summary>
		private Node _latest;
		private PathContext CurrentPath
		{
			get => _pathReference.SafeGetPath(SelectedCharacterInstance);
			set => _pathReference.SafeSetObject(value);
		}

		// --
		protected override void Activate()
		{
			base.Activate();
			_selectedAction.SetObject();
			_selectedWeapon.SetObject();
			_pathFactory.ResetCache();
			UpdateController(null);
		}
		protected override void Deactivate()
		{
			base.Deactivate();
			_pathFactory.ResetCache();
		}
		protected override void CleanUp()
		{
			base.CleanUp();
			_pathFactory.CurrentPath.Reset();
		}
		public override void UpdateController(Node target)
		{
			// Elligible for update ?
			if (target == _latest && !AlwaysUpdate())
			{
				return;
			}

			// Check cached paths
			if (target == null)
			{
				CurrentPath = null;
			}
			else if (_unitsRangeCache.TryGetRange(SelectedCharacterInstance, out var unitRange))
			{
				// A missing entry leaves the path null, which the check below treats as a mismatch
				// unless the target is the unit's own node.
				unitRange.computedPaths.TryGetValue(target, out var cachedPathForTarget);

				// All good -> Set
				CurrentPath = cachedPathForTarget;

				// Verify equality and fix
				if (target != SelectedCharacterInstance.CurrentNode
					&& (!unitRange.computedValidPaths.TryGetValue(target, out var cachedCanWalkTarget)
					|| cachedPathForTarget == null || SelectedCharacterInstance.CanWalk(cachedPathForTarget) != cachedCanWalkTarget))
				{
					Debug.LogWarning($"{nameof(MovementController)} {SelectedCharacterInstance.name} Cached Path does not match cached CanWalk!", this);

					// Recompute
					var path = this._tilemapGraph.Graph.ComputePath(SelectedCharacterInstance, target, _pathFactory);
					CurrentPath = path;

					var canWalk = SelectedCharacterInstance.CanWalk(CurrentPath);
					// Both cache entries are overwritten so later hovers agree; an unwalkable path
					// is reset only after being stored and assigned.
					unitRange.computedPaths[target] = path;
					unitRange.computedValidPaths[target] = canWalk;
					if (!canWalk)
					{
						path.Reset();
					}
				}
			}
			else
			{
				CurrentPath = _tilemapGraph.Graph.GetPath(SelectedCharacterInstance, target, _pathFactory);
			}
			_view.Draw(target, CurrentPath, requiresCanWalk: true);
			_latest = target;
		}
		/// <summary>
		/// A walkable path wins. Only when it cannot be walked, and
		/// _setHoveredEnemyRangeAsNodesOfInterest is set, are the hovered enemy's cached move,
		/// attack and area nodes added.
		/// </summary>
		protected override void FillNodesOfInterest(List<Node> nodes)
		{
			// Show Path
			if (SelectedCharacterInstance.CanWalk(CurrentPath))
			{
				nodes.AddRangeNotNullNoDuplicate(CurrentPath.path.Nodes);
			}
			// Show hovered target range
			else if (_setHoveredEnemyRangeAsNodesOfInterest
				&& _latestTarget != null
				&& _tilemapGraph.Graph.TryFindCharacterOnNode(_latestTarget, out var character)
				&& character.IsEnemy()
				&& _unitsRangeCache.TryGetRange(character, out var range))
			{
				nodes.AddRangeNotNullNoDuplicate(range.moveNodes);
				nodes.AddRangeNotNullNoDuplicate(range.attackNodes);
				nodes.AddRangeNotNullNoDuplicate(range.aoeNodes);
			}
		}
		/// <summary>
		/// A click needs a walkable path with an owner; PerformAction then only advances the flow,
		/// leaving the path in _pathReference.
		/// </summary>
		protected override bool CanClick(Node target)
		{
			return target != null && SelectedCharacterInstance.CanWalk(CurrentPath)
				&& CurrentPath != null && CurrentPath.Owner != null;
		}
		protected override void PerformAction(Node target)
		{
			this.TryRequestNextState();
		}
		protected override void RightClick()
		{
			base.RightClick();
			// Undoing the last movement keeps the character selected and fires its reference's
			// update callback; if nothing was undone, the character is deselected.
			if (_tilemapGraph.Graph.TryCancelLatestMovement(SelectedCharacterInstance))
			{
				_selectedWeapon.SetObject();
				_selectedAction.SetObject();
				_selectedCharacterInstance.CallUpdateCallback();
				return;
			}
			_selectedCharacterInstance.SetObject();
		}
	}
}
