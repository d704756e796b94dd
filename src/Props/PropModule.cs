using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tilemaps;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.Props
{
	/// <summary>
	/// Behaviour attached to a prop. Most accessors go through _prop without a null check, so
	/// SetProp must run before they are used.
	/// </summary>
	public class PropModule : ILockableUpdateable
	{
		protected Prop _prop;

		#region TacticMap Access
		/// <inheritdoc cref="Props.Prop.Active"/>
		internal bool Active => _prop.Active;
		/// <inheritdoc cref="Props.Prop.Origin"/>
		public Node Origin => _prop.Origin;
		/// <inheritdoc cref="Props.Prop.Barycentre"/>
		internal Vector3 Barycentre => _prop.Barycentre;
		/// <inheritdoc cref="Props.Prop.Nodes"/>
		internal List<Node> Nodes => _prop.Nodes;
		/// <inheritdoc cref="Props.Prop.UniqueId"/>
		internal string PropUniqueId => _prop.UniqueId;
		/// <inheritdoc cref="Props.Prop.Tile"/>
		internal MsTile PropTile => _prop?.Tile;
		/// <inheritdoc cref="Props.Prop.Tile"/>
		internal Sprite Icon => _prop.Tile?.sprite;
		internal Prop Prop => _prop;


		/// <summary>
		/// Only binds the owner; SetUp runs separately through SetupProp, so the owner is already
		/// set when SetUp reads the prop.
		/// </summary>
		internal void SetProp(Prop owner) => _prop = owner;
		internal void SetupProp() => SetUp();
		#endregion

		public Prop GetProp() => Prop;
		/// <inheritdoc cref="Props.Prop.ContainsNode"/>
		public bool ContainsNode(Node node) => _prop.ContainsNode(node);
		/// <inheritdoc cref="Props.Prop.FillNodes"/>
		public void FillNodes(List<Node> nodes) => nodes.AddRangeNotNullNoDuplicate(_prop.Nodes);
		/// <inheritdoc cref="Props.Prop.FillNodes"/>
		public PoolableList<Node> PoolNodes(out List<Node> nodes)
		{
			PoolableList<Node> ret = PoolableList<Node>.Pool(out nodes);
			FillNodes(nodes);
			return ret;
		}

		internal void ClearModule() => Clear();
		internal void Fallback(Prop fallbackProp) => OnFallback(fallbackProp);
		/// <inheritdoc cref="Props.Prop.ReplaceVisual"/>
		internal void ReplaceVisual(Tile tile) => _prop.ReplaceVisual(tile);
		/// <inheritdoc cref="Props.Prop.FlipX"/>
		internal void FlipX() => _prop.FlipX();
		/// <inheritdoc cref="Props.Prop.Deactivate"/>
		public void DeactivateProp() => _prop.Deactivate();
		internal virtual void AfterHit() { }
		internal void Deactivate() => OnDeactivate();


		/// <summary>
		/// Is called when the prop is constructed
		/// </summary>
		protected virtual void SetUp() { }
		/// <summary>
		/// Is called when the prop is destroyed
		/// </summary>
		protected virtual void Clear() { }
		protected virtual void OnFallback(Prop fallbackProp) { }
		protected virtual void OnDeactivate() { }

		/// <summary>
		/// Tints only the prop's own cell on its tilemap, not every node it covers.
		/// </summary>
		protected void SetColor(Color color) => _prop.Tilemap.SetColor(_prop.Cell, color);
		protected IEnumerator LerpColor(Color target, float duration) => _prop.Tilemap.Lerp(_prop.Cell, target, duration);

		/// <summary>
		/// Origin may be null here, in which case only the base text is printed.
		/// </summary>
		public override string ToString() => base.ToString() + " " + Origin?.ToString();

		#region ILockableUpdateable
		/// <summary> The callbacks of the object, not to be confused with Prop callback, this one is linked to this specific PropModule, while the TacticMap callback is for the prop itself</summary>
		private Action _onUpdatedCallback = null;
		/// <summary>
		/// A true toggle subscribes the callback and a false toggle unsubscribes it; subscribing
		/// the same delegate twice makes it run twice.
		/// </summary>
		public void RegisterUpdateCallback(Action callback, bool toggle)
		{
			if (toggle) _onUpdatedCallback += callback;
			else _onUpdatedCallback -= callback;
		}
		/// <summary>
		/// The module's own listeners run first, and then the update is passed on to the owning
		/// prop so its listeners also hear about it.
		/// </summary>
		public void CallUpdateCallback()
		{
			_onUpdatedCallback?.Invoke();
			_prop?.CallUpdateCallback();
		}
		#endregion
	}
}
