/*
 * Creates miners on the tactic map from an addressable prefab, either at the spawn points of a
 * room's level instance or from saved MinerData. Each new miner receives its instantiation handle
 * and is initialised with HP. It is then registered with its room (or the first revealed room when
 * restored), with the graph and with the shared miner list. Prepare empties that shared list.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap
{
	[CreateAssetMenu(fileName = "MinerFactory", menuName = "ValleLia/TacticMap/Miners/MinerFactory")]
	internal class MinerFactory : ScriptableObject
	{
		/// <summary>
		/// Starting HP for spawned miners, and the MaxHP given to restored miners, whose save holds
		/// only current HP.
		/// </summary>
		[SerializeField] private int _minersHP = 5;
		[SerializeField] private AssetReferenceGameObject _minerPrefabRef;
		[SerializeField] private MinerInstanceList _minerList;
		
		internal void Prepare()
		{
			_minerList.Clear();
		}
		
		internal IEnumerator SpawnRoomMiners(TacticMapGraph graph, TacticMapRoom room)
		{
			LevelBuilding.LevelInstance instance = room.RoomInstance;
			var minerSpawns = instance.GetMinerSpawnPoints();
			foreach (LevelBuilding.MinerSpawn minerSpawn in minerSpawns)
			{
				Node node = graph.GetNode(minerSpawn.position, minerSpawn.isOdd);
				// A spawn point with no matching graph node is logged and skipped, so the
				// remaining spawn points are still processed.
				if (node == null)
				{
					Debug.LogError("Could not find a node for miners");
					continue;
				}
				var minerInstantiateOperation = Addressables.InstantiateAsync(_minerPrefabRef.RuntimeKey);
				yield return minerInstantiateOperation;
				
				var miner = minerInstantiateOperation.Result.GetComponent<MinerInstance>();
				
				// The handle is passed before Init so that destroying the miner releases the
				// instance, even if the later steps never run.
				miner.SetPrefabLoadOperation(minerInstantiateOperation);
				yield return miner.Init(_minersHP);
				miner.SetNode(node);
				
				room.AddMiner(miner);
				graph.AddMiner(miner);
				
				_minerList.Add(miner);
			}
		}

		internal IEnumerator RestoreMiner(TacticMapGraph graph, MinerData data)
		{
			// Miners saved with zero or negative HP are not recreated at all.
			if (data.hp <= 0) yield break;
			var minerInstantiateOperation = Addressables.InstantiateAsync(_minerPrefabRef);
			yield return minerInstantiateOperation;
			
			var miner = minerInstantiateOperation.Result.GetComponent<MinerInstance>();
			
			miner.SetPrefabLoadOperation(minerInstantiateOperation);
			yield return miner.Restore(graph, data, _minersHP);
			
			// A restored miner joins the first revealed room if there is one; otherwise it is
			// registered only with the graph and the list.
			TacticMapRoom revealedRoom = graph.TilemapGraph.RevealedRooms.SafeGet(0);
			revealedRoom?.AddMiner(miner);
			graph.AddMiner(miner);
			
			_minerList.Add(miner);
		}
	}
}
