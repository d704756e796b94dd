/*
 * Spawns enemy reinforcements around the map's first communications tent when antennas are
 * activated, either at once on each activation or deferred to the flow's post-processing step. The
 * public PostProcess either runs Trigger directly or queues the antenna in ActivatedThisTurn, and
 * the overridden PostProcess later hands the flow a routine that triggers each queued antenna in
 * order and then clears the queue. Trigger focuses the camera on the tent, picks random free nodes
 * from the spawn pattern and spawns weighted enemies in parallel. Once no other antenna is still
 * active, the camera focuses the tent origin again as reinforcement feedback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
	public class CommunicationsAntennaPostProcessor : FlowPostProcessor
	{
		/// <summary>
		/// Each entry is picked in SpawnEnemy with probability proportional to weight.
		/// </summary>
		[System.Serializable]
		struct SpawnConfig
		{
			public EnemySheet sheet;
			public int weight;

			/// <summary>
			/// Built from the shared static TotalWeight, so with the default of 10 it reads "/10".
			/// </summary>
			private static string TotalWeightLabel => "/" + TotalWeight;
			public static int TotalWeight = 10;
		}
		[SerializeField]
		bool _spawnOnActivateAntenna = true;
		[SerializeField]
		Vector2Int _enemiesSpawnCountRandomrange = new Vector2Int(2, 5);
		[SerializeField]
		TacticMapFlowManager _flow;
		[SerializeField]
		TacticMapFactory _factory;
		[SerializeField]
		string _reinforcementsText;
		[SerializeField]
		AoEPatron _spawnPatron;
		[SerializeField]
		List<SpawnConfig> _spawnConfigs;
		List<CommunicationsAntenna> _activatedThisTurn;

		/// <summary>
		/// Created on first read with capacity 20, so callers never see null.
		/// </summary>
		List<CommunicationsAntenna> ActivatedThisTurn => _activatedThisTurn ??= new List<CommunicationsAntenna>(20);
		public IEnumerator PostProcess(CommunicationsAntenna activatedAntenna)
		{
			if (_spawnOnActivateAntenna)
			{
				yield return Trigger(activatedAntenna);
			}
			else
			{
				// Queued before the scan, so the antenna just activated counts as handled.
				ActivatedThisTurn.Add(activatedAntenna);
				using (_flow.TacticMap.PoolPropModules<CommunicationsAntenna>(out var allAntenna))
				using (_flow.TacticMap.PoolPropModules(out List<CommunicationsTent> tents))
				{
					// With no tent the routine ends without feedback, but the antenna stays
					// queued.
					if (tents.IsNullOrEmpty())
					{
						yield break;
					}
					var tent = tents[0];
					foreach (var antenna in allAntenna)
					{
						// Any active antenna not yet activated this turn ends the routine; the
						// feedback plays only once every active antenna is queued.
						if (ActivatedThisTurn.Contains(antenna) == false && antenna.Active)
						{
							yield break;
						}
					}
					yield return FeedbackReinforcements(tent);
				}
			}
		}

		/// <summary>
		/// Reports nothing to run in immediate mode or when no antenna was queued.
		/// </summary>
		protected override bool PostProcess(out IEnumerator postProcess)
		{
			if (_spawnOnActivateAntenna || ActivatedThisTurn.IsNullOrEmpty())
			{
				postProcess = null;
				return false;
			}

			postProcess = PostProcessActivatedAntennes();
			return true;
		}
		/// <summary>
		/// The pooled lists and the factory's enemy spawn scope are disposed when the routine
		/// leaves the using block, including through the early yield breaks.
		/// </summary>
		IEnumerator Trigger(CommunicationsAntenna activatedAntenna)
		{
			using (_flow.TacticMap.PoolPropModules(out List<CommunicationsTent> tents))
			using (PoolableList<Node>.Pool(out var spawnNodesCandidates))
			using (PoolableList<Node>.Pool(out var spawnNodes))
			using (PoolableList<WaitForRentetorCoroutine>.Pool(out var routines))
			using (_factory.GetEnemySpawnScope())
			{
				if (tents.IsNullOrEmpty())
				{
					yield break;
				}
				var tent = tents[0];
				var tentBarycentre = _flow.TacticMap.Barycentre(tent);
				yield return _flow.Camera.FocusNode(tentBarycentre);

				// Candidate nodes come from the spawn pattern applied at the tent origin facing
				// North.
				_spawnPatron.FillNodes(_flow.TacticMap.NavigationGraph, tent.Origin, EDirection.North, spawnNodesCandidates);

				//Exclude occupied nodes
				_flow.TacticMap.RemoveOccupiedNodes(spawnNodesCandidates);

				// For example, a roll of 4 with only 3 free candidates spawns 3, and with no free
				// candidate nothing spawns.
				var spawnCount = RandomHelper.RandomRange(_enemiesSpawnCountRandomrange, true);
				spawnCount = Mathf.Min(spawnCount, spawnNodesCandidates.Count);
				spawnNodesCandidates.FillRandoms(spawnCount, spawnNodes);

				foreach (var node in spawnNodes)
				{
					// All spawns start together; the wait below resumes only after every one has
					// finished.
					CoroutineHelper.StartAndAddRoutine(SpawnEnemy(node, tentBarycentre), routines);
				}

				yield return CoroutineHelper.WaitForRoutines(routines);

				// In deferred mode the remaining-antenna check is done by the public PostProcess,
				// so it is skipped here.
				if (!_spawnOnActivateAntenna)
				{
					yield break;
				}

				using (_flow.TacticMap.PoolPropModules(out List<CommunicationsAntenna> allAntenna))
				{
					foreach (var antenna in allAntenna)
					{
						// The triggering antenna is excluded by reference, so only other active
						// antennas block the feedback.
						if (antenna != activatedAntenna && antenna.Active)
						{
							yield break;
						}
					}
					yield return FeedbackReinforcements(tent);
				}
			}
		}
		/// <summary>
		/// Faces each new enemy toward the tent barycentre, then reads the spawned character back
		/// from its node to play the reveal.
		/// </summary>
		IEnumerator SpawnEnemy(Node spawnNode, Node tentBarycentre)
		{
			var spawnConfig = _spawnConfigs.Random(s => s.weight);
			var direction = spawnNode.DirectionToNotAligned(tentBarycentre);
			yield return _factory.SpawnEnemy(_flow.TacticMap, spawnConfig.sheet, spawnNode, direction, false);
			var enemy = _flow.TacticMap.GetCharacterOnNode(spawnNode);
			yield return _factory.RevealEnemyWithAnim(enemy, "", 0);
		}
		/// <summary>
		/// Antennas trigger one after another, so each batch of spawns finishes before the next;
		/// the queue is cleared only after all of them.
		/// </summary>
		IEnumerator PostProcessActivatedAntennes()
		{
			foreach (var antenna in ActivatedThisTurn)
			{
				yield return Trigger(antenna);
			}
			ActivatedThisTurn.Clear();
		}

		/// <summary>
		/// The feedback is only a camera focus on the tent origin.
		/// </summary>
		IEnumerator FeedbackReinforcements(CommunicationsTent tent)
		{
			yield return _flow.Camera.FocusNode(tent.Origin);
		}
	}
}
