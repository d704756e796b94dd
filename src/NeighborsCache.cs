/*
 * Answers whether a node exists at a 2D offset from a centre cell, searching a fixed list of
 * candidate nodes and remembering each answer. Instances come from a static pool. The Pool
 * factories set the centre and the candidates and can also add a dodge filter. Dispose returns the
 * instance to the pool, and ResetElement then frees the inner pooled list and dictionary.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
	public class NeighborsCache : IPoolable, IDisposable
	{
		private bool _ignoreElevation;
		private bool _ignoreDodge;
		private UnitRange _range;
		private int _dodge;
		private Vector3Int _center;
		private PoolableList<Node> _nodes;
		/// <summary>
		/// Stores both hits and misses, with null marking an offset already known to be empty.
		/// </summary>
		private PoolableDictionary<Vector2Int, Node> _neighbors;
		
		public bool HasNeighbour(Vector2Int offset, out Node neighbour)
		{
			var neighbors = _neighbors.Dictionary;

			if (neighbors.TryGetValue(offset, out neighbour))
			{
				// A cached null means a miss that was already searched, so the node list is not
				// scanned again.
				return neighbour != null;
			}

			// Example: centre (3,4,1) and offset (1,0) give the target cell (4,4,1).
			Vector3Int targetNeighbour = _center + (Vector3Int) offset;
			foreach (var n in _nodes.List)
			{
				var coordinates = n.Coordinates;
				// A candidate at the centre's own cell is never returned as a neighbour.
				if (_center == coordinates) { continue; }

				if (CanAdd(n, coordinates, targetNeighbour))
				{
					neighbour = n;
					neighbors.Add(offset, neighbour);
					return true;
				}
			}
			
			neighbors.Add(offset, null);
			return false;
		}
		
		private bool CanAdd(Node n, Vector3Int coordinates, Vector3Int targetNeighbour)
		{
			// When a range is set and dodge is not ignored, only nodes whose dodge value equals
			// the centre's can count as neighbours.
			if (!_ignoreDodge && _range != null && _range.GetDodge(n) != _dodge) { return false; }

			if (coordinates == targetNeighbour) { return true; }
			// An exact 3D match always counts. Otherwise a node counts only when elevation is
			// ignored and Check2DCoordinates accepts the target.
			return _ignoreElevation && n.Check2DCoordinates(targetNeighbour);
		}

		public void ResetElement()
		{
			_nodes?.Free();
			_nodes = null;
			
			_neighbors?.Free();
			_neighbors = null;
			
			_ignoreElevation = false;
			_ignoreDodge = false;
			_range = null;
			_dodge = 0;
		}

		public void Prepare()
		{
			_nodes = PoolableList<Node>.Pool();
			_neighbors = PoolableDictionary<Vector2Int, Node>.Pool();
		}

		public void Free()
		{
			StaticPooler<NeighborsCache>.Free(this);
		}
		
		public void Dispose()
		{
			this.Free();
		}

		public static NeighborsCache Pool(Node center, IEnumerable<Node> nodes, bool ignoreElevation = false)
		{
			return Pool(center.Coordinates, nodes, ignoreElevation);
		}
		
		public static NeighborsCache Pool(Vector3Int center, IEnumerable<Node> nodes, bool ignoreElevation = false)
		{
			// Uses _nodes right after Get, so the pooled instance must already have run Prepare.
			var cache = StaticPooler<NeighborsCache>.Get();
			cache._ignoreElevation = ignoreElevation;
			cache._center = center;
			cache._nodes.List.AddRange(nodes);
			return cache;
		}
		
		public static NeighborsCache Pool(UnitRange range, Node center, IEnumerable<Node> nodes, bool ignoreElevation, bool ignoreDodge)
		{
			var cache = Pool(center.Coordinates, nodes, ignoreElevation);
			cache._ignoreDodge = ignoreDodge;
			cache._range = range;
			// Reads the centre's dodge value from the range once, and CanAdd then compares each
			// candidate's dodge value against it.
			cache._dodge = range.GetDodge(center);
			return cache;
		}
	}
}
