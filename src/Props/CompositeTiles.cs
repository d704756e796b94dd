/*
 * Places extra tiles around a prop's origin. Each tile is loaded synchronously through
 * Addressables and spawned at an east then north offset from the pivot. The load handles are kept
 * so ReleaseTiles can release them, and the finalizer calls it too.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap.Props
{
	public class CompositeTiles : PropModule
	{
		private List<CompositeTileEntryRef> Tiles { get; set; }
		private TacticMapFactory Factory { get; set; }
		private TacticMapGraph Graph { get; set; }
		private PropModuleConfigTable Table { get; set; }
		private List<AsyncOperationHandle<MsTile>> _tileLoadOperations = new();
		public CompositeTiles(List<CompositeTileEntryRef> tiles, TacticMapFactory factory, TacticMapGraph graph, PropModuleConfigTable table)
		{
			Factory = factory;
			Graph = graph;
			Table = table;
			// Copies the list, so later changes to the caller's list do not affect spawning.
			Tiles = new List<CompositeTileEntryRef>(tiles);
		}
		~CompositeTiles()
		{
			ReleaseTiles();
		}
		internal void SpawnTiles()
		{
			foreach (var tileConfig in Tiles)
			{
				var loadOp = Addressables.LoadAssetAsync<MsTile>(tileConfig.tileRef);
				_tileLoadOperations.Add(loadOp);
				// Blocks until the load completes, so Result can be used on the next lines.
				loadOp.WaitForCompletion();
				// An offset of (2, 1) walks two nodes east, then one node north.
				var node = Graph.DistantNeighbour(_prop.Origin, EDirection.East, tileConfig.offsetFromPivot.x);
				node = Graph.DistantNeighbour(node, EDirection.North, tileConfig.offsetFromPivot.y);
				Factory.SpawnProp(Graph, Table, _prop.Tilemap, loadOp.Result, node);
			}
		}
		internal void ReleaseTiles()
		{
			foreach (var loadOp in _tileLoadOperations)
			{
				Addressables.Release(loadOp);
			}
			// Clearing the list means a later call, such as the one from the finalizer, releases
			// nothing twice.
			_tileLoadOperations.Clear();
		}
	}
}
