/*
 * Switches a sprite between a faded and an opaque tint, and between the gameplay and ground
 * sorting layers. The layer depends on the visibility that DepthSorting reports for the node the
 * sprite stands on. The object registers with DepthSorting for its lifetime, and moving it to a
 * new node asks DepthSorting to apply the fade again.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	public class DepthSortable : MonoBehaviour, IDepthSortable {
		[SerializeField] SpriteRenderer _renderer;
		[SerializeField] DepthSorting _depthSorting;
		[SerializeField] string _gameplayLayer;
		[SerializeField] string _groundLayer;
		[SerializeField] bool _alwaysVisible;

		[SerializeField] float _alpha = 0.5f;
		Color _color = Color.white;
		/// <summary>
		/// Setting the colour does not touch the renderer; it shows only on the next Set call.
		/// </summary>
		public Color Color {
			get => _color;
			set => _color = value;
		}

		Node _node;
		
		Transform IDepthSortable.transform => transform;

		void Awake()
		{
			Register(true);
		}

		void OnDestroy()
		{
			Register(false);
		}

		public void Register(bool toggle)
		{
			_depthSorting?.Register(this, toggle);
		}

		public Node CurrentNode {
			get => _node;
			set {
				_node = value;
				// Assigning a node lets DepthSorting decide again whether this object fades.
				_depthSorting?.SetAlpha(this);
			}
		}

		public bool alphad
		{
			get;
			set;
		}

		public void Set(bool alpha)
		{
			if(alpha)
			{
				// Scales the tint's own alpha, so with _alpha 0.5 a colour at alpha 0.8 renders at
				// 0.4.
				_renderer.color = _color.SetAlpha(_alpha * _color.a);
			}
			else
			{
				_renderer.color = _color;
			}

			// With no node or no DepthSorting, the sorting layer keeps its current value.
			if (CurrentNode == null || _depthSorting == null)
			{
				return;
			}
			EVisibilityState state = _depthSorting.GetVisibility(CurrentNode);
			// Visibility Hidden still uses the gameplay layer when _alwaysVisible is set.
			if (alphad || state == EVisibilityState.Gameplay || (_alwaysVisible && state == EVisibilityState.Hidden))
			{
				_renderer.sortingLayerName = _gameplayLayer;
			}
			else
			{
				_renderer.sortingLayerName = _groundLayer;
			}
		}

		IEnumerable<string> GetLayers()
		{
			foreach (SortingLayer sortingLayer in SortingLayer.layers)
			{
				yield return sortingLayer.name;
			}
		}
	}
}
