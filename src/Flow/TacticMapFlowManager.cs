/*
 * Drives the turn flow of a tactic map mission as a ScriptableObject that flow states yield on. It
 * holds the current tilemap graph, counts turns, and tracks the active side in an index: -1 for
 * none, 0 for the player and 1 for the enemy. ComputeMissionGraph, or Prepare followed by it, or
 * RestoreGraph sets up the graph and parties, and StartMission or RestoreGraph marks the mission
 * as started. NewTurn and EndPartyTurn advance the turn and the side. The reveal and connect
 * coroutines, apart from RevealAll, clear holes first and finish with SetCurrentParty, so the
 * shared selectable list matches the active side.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Missions.UI;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using Rentetor.Tools.GUI;
using Rentetor.Tools.PropertyDriver;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
	[CreateAssetMenu(fileName = "TacticMapFlowManager", menuName = "ValleLia/TacticMap/TacticMapFlowManager")]
	public class TacticMapFlowManager : RentetorScriptableObject
	{
		/// <summary>
		/// Shake strength passed to CamShake.PerformShake when Tilt shakes a room.
		/// </summary>
		[SerializeField]
		float _tiltIntensity = .25f;

		/// <summary>
		/// Shake length passed to CamShake.PerformShake alongside _tiltIntensity.
		/// </summary>
		[SerializeField]
		float _tiltDuration = 1.5f;

		/// <summary>
		/// AddPlayerCharacter leaves out sheets listed in _unselectableSheets, but
		/// UpdateSelectableCharacters synchronizes this list with every party instance without that
		/// filter.
		/// </summary>
		[SerializeField]
		CharacterInstanceList _playerCharacters;
		/// <summary>
		/// SetCurrentParty fills this with the player's selectable units on the player side and
		/// sets it to null on the enemy side.
		/// </summary>
		[SerializeField]
		CharacterInstanceList _selectableCharacters;
		[SerializeField]
		CharacterInstanceReference _selectedCharacter;

		[SerializeField]
		CharacterList _unselectableSheets;

		[SerializeField]
		CharacterParty _playerParty;
		/// <summary>
		/// Handed to TilemapGraph.RemoveRoom on every room removal.
		/// </summary>
		[SerializeField]
		CanReviveComputer _canRevive;
		[SerializeField]
		CharacterParty _enemyParty;
		[SerializeField]
		BossInstanceReference _boss;

		[SerializeField]
		MissionSheetReference _mission;
		[SerializeField]
		MissionRewardReference _mainReward;
		[SerializeField]
		MissionObjectiveReference _secondaryObjective;
		[SerializeField]
		MissionRewardReference _secondaryReward;
		/// <summary>
		/// Clear resets this with the mission and both rewards, using null-safe reads of each
		/// reference.
		/// </summary>
		[SerializeField]
		ObjectivesContextReference _objectivesContext;

		[SerializeField]
		UnitsRangeCache _unitsRangeCache;
		[SerializeField]
		UnitsTrackedData _unitsTrackedData;
		[SerializeField]
		EnemyReinforcementsContextReference _enemyReinforcements;

		/// <summary>
		/// Post-process run after room reveals unless BlockRevealPostProcess has blocked it.
		/// </summary>
		[SerializeField]
		FlowPostProcess _revealRoomFlow;

		/// <summary>
		/// Clear sets this back to 1.
		/// </summary>
		[SerializeField]
		Values.FloatValue _zoomFactor;

		[SerializeField]
		AudioPlayer _audioPlayer;
		[SerializeField]
		AudioEvent _roomTiltSfx;
		[SerializeField]
		AudioEvent _roomDropSfx;

		[NonSerialized]
		TilemapGraph _graph;
		/// <summary>
		/// Only written during the player side by RecordSelectedCharacter, and read back by
		/// SelectPlayerCharacter at the next turn.
		/// </summary>
		[NonSerialized]
		CharacterInstance _latestPlayerCharacter;

		/// <summary>
		/// EndPartyTurn raises this by one, so a second call after the enemy side gives 2, which
		/// SetCurrentParty treats as neither side.
		/// </summary>
		[NonSerialized]
		int _currentParty = -1;
		/// <summary>
		/// Starts at -1 until Clear or Reset sets 0; IncrementTurns is its only incrementer.
		/// </summary>
		[NonSerialized]
		int _turns = -1;

		/// <summary>
		/// Set by Prepare so that ComputeMissionGraph skips its Clear and keeps the prepared first
		/// room and player party.
		/// </summary>
		[NonSerialized]
		bool _prepared;

		[NonSerialized]
		bool _blockedRevealFlow;

		[NonSerialized]
		bool _hasStarted;

		internal TilemapGraph TilemapGraph => _graph;
		public bool IsPlayerTurn => _currentParty == 0;
		internal bool IsEnemyTurn => _currentParty == 1;
		internal CharacterParty PlayerParty => _playerParty;
		internal CharacterList UnselectableSheets => _unselectableSheets;


		/// <summary>
		/// True only with a graph, a chosen side, and after StartMission or RestoreGraph has run.
		/// </summary>
		public bool HasStarted => TacticMap != null && _currentParty >= 0 && _hasStarted;

		public TacticMapCamera Camera => _graph?.Camera;
		public TacticMapGraph TacticMap => _graph?.Graph;
		public int Turns => _turns;
		public ObjectivesContext Objectives => _objectivesContext.Object;

		/// <summary>
		/// Clears only when asked to and Prepare has not already run. It then computes the graph,
		/// runs every entity's new-turn step, syncs the player list and hands control to the player
		/// side.
		/// </summary>
		public IEnumerator ComputeMissionGraph(TilemapGraph tilemapGraph, bool clear = true)
		{
			if (clear && !_prepared)
			{
				Clear();
			}
			_prepared = true;
			_hasStarted = false;
			Debug.Log($"<color=blue>{name}</color> Compute Mission Graph", this);
			_graph = tilemapGraph;
			_selectableCharacters.Clear();
			// The graph is set to turn 1 here although _turns keeps its current value; the first
			// NewTurn raises _turns.
			tilemapGraph.SetTurn(1);
			yield return tilemapGraph.ComputeGraph(this);
			yield return NewTurnAllEntities();
			UpdateSelectableCharacters();
			// Must be 0 before SetCurrentParty so the selectable list receives player units rather
			// than being set to null.
			_currentParty = 0;
			yield return SetCurrentParty();
		}

		internal IEnumerator StartMission(TilemapGraph tilemapGraph)
		{
			Debug.Log($"<color=blue>{name}</color> Start Mission", this);
			yield return tilemapGraph.AfterRevealRoom();
			_boss.SetObject(TacticMap.Boss);
			_hasStarted = true;
		}

		/// <summary>
		/// The range cache is cleared and the turn-start backup taken before the counter moves.
		/// History then records the new turn number, and entities run their new-turn step before
		/// play returns to the player side.
		/// </summary>
		internal IEnumerator NewTurn()
		{
			_unitsRangeCache.ClearAllCache();
			_unitsTrackedData.SetupTurnStartBackup();
			IncrementTurns();
			TacticMap.History.RecordNewTurn(Turns);
			Debug.Log($"<color=blue>{name}</color> New turn", this);
			SynchronizationHelper.ClearDesynchronized();
			yield return NewTurnAllEntities();
			_currentParty = 0;
			yield return SetCurrentParty();
		}

		internal void SelectPlayerCharacter()
		{
			// Nothing is auto-selected while Turns is 0 or 1.
			if (Turns <= 1) return;

			CharacterInstance instance;
			// The remembered character is reused only while it is still in the party, for example
			// not after it was removed; otherwise the party's first instance is chosen.
			if (
				_latestPlayerCharacter != null
				&&
				_playerParty.Instances.Contains(_latestPlayerCharacter)
				)
			{
				instance = _latestPlayerCharacter;
			}
			else
			{
				instance = _playerParty.Instances.SafeGet(0);
			}

			_selectedCharacter.SetObject(instance);
		}

		internal IEnumerator EndPartyTurn()
		{
			// With the index at 0 this hands over to the enemy side (1).
			_currentParty += 1;
			yield return SetCurrentParty();
		}

		internal IEnumerator TryRevealNextRoom()
		{
			// Does nothing without a graph or while the graph reports it is not ready for the next
			// room.
			if (_graph == null || !_graph.ReadyToRevealNextRoom)
			{
				yield break;
			}
			yield return ForceRevealNextRoom(true);
		}

		/// <summary>
		/// Order matters: holes are cleared, the room is revealed and connected, and the
		/// post-process runs. The graph's after-reveal step follows, then units spawned in the
		/// latest room are set up only on request, and the selectable list is synced last.
		/// </summary>
		internal IEnumerator ForceRevealNextRoom(bool initSpawnedUnits, bool resetCamera = true)
		{
			yield return ClearHoles();
			yield return _graph.RevealAndConnectNextRoom();
			yield return TryRevealFlow();
			yield return _graph.AfterRevealRoom(resetCamera);
			if (initSpawnedUnits)
			{
				yield return _graph.InitLatestRoomUnits();
			}
			yield return SetCurrentParty();
		}

		internal void RecordSelectedCharacter()
		{
			// Selections made during the enemy side are not remembered.
			if (_currentParty == 0)
			{
				_latestPlayerCharacter = _selectedCharacter.Object;
			}
		}

		/// <summary>
		/// Setting the index to -1 makes HasStarted false, and the next ComputeMissionGraph may
		/// clear again because _prepared is reset.
		/// </summary>
		internal void Reset()
		{
			_currentParty = -1;
			_turns = 0;
			_prepared = false;
			CoroutineHelper.Stop();
		}

		internal void BlockRevealPostProcess(bool toggle)
		{
			_blockedRevealFlow = toggle;
		}

		public IEnumerator AddPlayerCharacter(CharacterInstance instance)
		{
			// The unit joins the party as an assist and becomes a map agent even when its sheet is
			// unselectable.
			_playerParty.AddAssist(instance);
			TacticMap.AddAgent(instance);
			if (!_unselectableSheets.Contains(instance.Sheet))
			{
				_playerCharacters.Add(instance);
			}

			yield return SetCurrentParty();
		}

		public IEnumerator RemovePlayerCharacter(CharacterInstance instance)
		{
			_playerCharacters.Remove(instance);
			_playerParty.RemoveAssist(instance);
			yield break;
		}

		public void RemoveFromSelectablePlayers(CharacterInstance instance)
		{
			_playerCharacters.Remove(instance);
		}

		/// <summary>
		/// Entries line up by index with RevealedRooms, so entry i marked removed drops revealed
		/// room i. Rooms are collected first and removed after the loop, so the indexing runs
		/// against the list as restored.
		/// </summary>
		public IEnumerator RestoreGraph(TilemapGraph graph, List<MissionPathEntry> entries)
		{
			Clear();
			_graph = graph;
			_selectableCharacters.Clear();
			yield return _graph.Restore(this, entries);

			using (Rentetor.Tools.PoolableList<TacticMapRoom>.Pool(out var toRemove))
			{
				for (int i = 0; i < entries.Count; i++)
				{
					var entry = entries[i];
					if (entry.removed)
					{
						toRemove.Add(_graph.RoomsContext.RevealedRooms[i]);
					}
				}

				foreach (var room in toRemove)
				{
					RemoveRoom(room, true);
				}
			}

			Camera.ResetBounds();

			// The player side is set directly; the selectable list is not synchronized here.
			_currentParty = 0;

			_hasStarted = true;
		}

		public IEnumerator RevealAll(bool dropTilemaps)
		{
			yield return _graph.RevealAll(dropTilemaps);
			yield return TryRevealFlow();
		}

		public IEnumerator RestoreCharacters()
		{
			UpdateSelectableCharacters();
			yield break;
		}

		/// <summary>
		/// Steps one turn at a time so each step updates the graph turn and objectives: Turns 0 and
		/// turns 3 gives three increments, and a lower target changes nothing.
		/// </summary>
		public void RestoreTurns(int turns)
		{
			while (Turns < turns)
			{
				IncrementTurns();
			}
		}

		public bool IsAssist(CharacterInstance unit) => _playerParty.IsAssist(unit);

		public void FillAgents(List<CharacterInstance> agents)
		{
			agents.AddRange(_playerParty.AllInstances);
			agents.AddRange(_enemyParty.AllInstances);
		}

		/// <summary>
		/// The graph is assigned before Clear so Clear also clears it. _prepared then lets
		/// ComputeMissionGraph keep this first room.
		/// </summary>
		public IEnumerator Prepare(TilemapGraph tilemapGraph)
		{
			_graph = tilemapGraph;
			Clear();
			tilemapGraph.SetTurn(1);
			yield return tilemapGraph.PrepareFirstRoom();
			_prepared = true;
		}

		public IEnumerator ForceReveal(EDirection direction, bool initSpawnedUnits, bool resetCamera = true)
		{
			yield return ClearHoles();
			yield return _graph.RevealAndConnectNextRoom(direction);
			yield return TryRevealFlow();
			yield return _graph.AfterRevealRoom(resetCamera);
			if (initSpawnedUnits)
			{
				yield return _graph.InitLatestRoomUnits();
			}
			yield return SetCurrentParty();
		}

		public IEnumerator ForceReveal(TacticMapRoom from, EDirection direction, bool initSpawnedUnits = true, bool resetCamera = true)
		{
			yield return ClearHoles();
			yield return _graph.RevealAndConnectNextRoom(from, direction);
			yield return TryRevealFlow();
			yield return _graph.AfterRevealRoom(resetCamera);
			if (initSpawnedUnits)
			{
				yield return _graph.InitLatestRoomUnits();
			}
			yield return SetCurrentParty();
		}

		public IEnumerator ConnectRoom(RoomHandle room, EDirection direction, bool resetCamera = false)
		{
			yield return ClearHoles();
			yield return _graph.RevealAndConnect(room.Id, direction);
			yield return _graph.AfterRevealRoom(resetCamera);
			yield return SetCurrentParty();
		}

		public IEnumerator ConnectRoom(TacticMapRoom from, string fromPoolId, RoomHandle room, EDirection direction, bool dropTilemaps, bool resetCamera = false, bool instant = false)
		{
			yield return ClearHoles();
			yield return _graph.RevealAndConnect(from, fromPoolId, room.Id, direction, dropTilemaps, instant);
			yield return _graph.AfterRevealRoom(resetCamera);
			yield return SetCurrentParty();
		}


		/// <summary>
		/// Removes and destroys the room right after the camera focus, with no tilt or drop.
		/// </summary>
		public IEnumerator FocusAndRemoveRoom(TacticMapRoom room)
		{
			yield return Camera.FocusRoomRoutine(room);
			TilemapGraph.RemoveRoom(room, true, _canRevive);
		}

		public void RemoveRoom(TacticMapRoom room, bool destroy)
		{
			TilemapGraph.RemoveRoom(room, destroy, _canRevive);
		}

		public IEnumerator FocusDropAndRemoveRoom(TacticMapRoom room, bool tilt = true)
		{
			yield return Camera.FocusRoomRoutine(room);
			yield return DropAndRemoveRoom(room, tilt);
		}

		/// <summary>
		/// Flames in the room are deactivated together and awaited first. Every entity in the room
		/// then slides 20 units below the room's position over 0.5 while the drop sound plays at
		/// the centre of the room's nodes. Once all slides finish, the room is removed and
		/// destroyed.
		/// </summary>
		public IEnumerator DropAndRemoveRoom(TacticMapRoom room, bool tilt)
		{
			if (tilt)
			{
				yield return Tilt(room);
			}

			using (room.PoolNodes(out List<Node> nodes))
			using (TacticMap.PoolPropModulesInRoom(room, out List<IFlame> flames))
			using (Rentetor.Tools.PoolableList<WaitForRentetorCoroutine>.Pool(out var drops))
			using (Rentetor.Tools.PoolableList<Transform>.Pool(out var transforms))
			{
				foreach (IFlame flame in flames)
				{
					flame.Deactivate(1).StartAndAddRoutine(drops);
				}

				yield return drops.WaitForRoutines();
				// The same list is reused to collect the slide routines.
				drops.Clear();

				TacticMap.FillEntitiesTransforms(room, transforms);

				foreach (var transform in transforms)
				{
					WaitForRentetorCoroutine task = transform.LerpPosition(.5f, room.transform.position - (Vector3.up * 20), startInWorldSpace: false).StartCoroutine();
					drops.Add(task);
				}

				_audioPlayer.SafePlay(_roomDropSfx, nodes.Barycentre());

				yield return drops.WaitForRoutines();

				RemoveRoom(room, true);
			}
		}

		/// <summary>
		/// Entities on the room's nodes are parented to the room so the shake moves them with it.
		/// The ReDraw callback refreshes the room tilemaps during the shake, and afterwards the
		/// entities are moved back to the scene root.
		/// </summary>
		public IEnumerator Tilt(TacticMapRoom room)
		{
			void ReDraw()
			{
				room.UpdateAllTilemaps();
			}

			yield return Camera.FocusRoomRoutine(room);

			using (room.PoolNodes(out List<Node> nodes))
			using (TacticMap.PoolEntitiesOnNodes(nodes, out List<IEntity> entities))
			{
				foreach (var unit in entities)
				{
					unit.transform.SetParent(room.transform);
				}

				var shake = room.gameObject.AddMissingComponent<CamShake>();
				_audioPlayer.SafePlay(_roomTiltSfx, nodes.Barycentre());
				yield return shake.PerformShake(_tiltIntensity, _tiltDuration, true, true, true, ReDraw);

				foreach (var unit in entities)
				{
					unit.transform.SetParent(null);
				}
			}
		}

		/// <summary>
		/// Null units are never allies, a unit is its own ally, and members of the same party are
		/// allies. The boss dummy also counts as an ally of enemy party members: dummy and an enemy
		/// gives true, dummy and a player unit gives false.
		/// </summary>
		public bool AreAllies(CharacterInstance a, CharacterInstance b)
		{
			if (a.IsNull() || b.IsNull()) return false;
			if (a == b) return true;
			if (_playerParty.IsInParty(a) && _playerParty.IsInParty(b)) return true;
			if (_enemyParty.IsInParty(a) && _enemyParty.IsInParty(b)) return true;
			if (TacticMap == null || TacticMap.Boss.IsNull() || TacticMap.Boss.DummyCharacter.IsNull()) return false;

			// && binds tighter than ||, so each side pairs the dummy with the other unit being in
			// the enemy party.
			if (a == TacticMap.Boss.DummyCharacter && _enemyParty.IsInParty(b) || b == TacticMap.Boss.DummyCharacter && _enemyParty.IsInParty(a)) return true;
			return false;
		}

		public IEnumerator ForceSetParty()
		{
			return SetCurrentParty();
		}

		/// <summary>
		/// Keeps the player party and _prepared, unlike the default Clear.
		/// </summary>
		public void ClearAll(bool destroyRooms = true)
		{
			Clear(false, destroyRooms);
		}

		private void Clear(bool clearPlayerParty = true, bool destroyRooms = true)
		{
			MsTileBase.ClearAnimOverrides();
			_graph.Safe()?.Clear(destroyRooms);
			if (clearPlayerParty)
			{
				_playerParty.ClearInstances();
				_prepared = false;
			}
			_enemyParty.ClearParty();
			_boss.SafeGetObject().DestroyGO();
			_boss.SetObject(null);
			_selectableCharacters.Clear();
			_turns = 0;
			_objectivesContext.Reset(_mission.SafeGetObject(), _mainReward.SafeGetObject(), _secondaryObjective.SafeGetObject(), _secondaryReward.SafeGetObject());
			_blockedRevealFlow = false;
			_enemyReinforcements.Object.Clear();
			_hasStarted = false;
			_zoomFactor.SafeSetIfValueChanged(1);
		}

		/// <summary>
		/// Index 0 syncs player units, 1 sets the list to null, and any other value leaves it
		/// unchanged. Each path ends with one yield of null.
		/// </summary>
		private IEnumerator SetCurrentParty()
		{
			if (_currentParty == 0)
			{
				using (_playerParty.PoolAllSelectablePlayerUnits(out List<CharacterInstance> selectableCharacters))
				{
					_selectableCharacters.GetValue.Synchronize(selectableCharacters);
				}
			}
			else if (_currentParty == 1)
			{
				_selectableCharacters.Set(null);
			}
			yield return null;
		}

		private void IncrementTurns()
		{
			_turns += 1;
			Debug.Log($"New Turn: {_turns}");
			_graph?.SetTurn(_turns);
			// The objectives counter advances only when behind, so with _turns 3 and objectives at
			// 3 it stays at 3.
			if (_turns > _objectivesContext.Object.Turns)
			{
				_objectivesContext.Object.IncrementTurns();
			}
		}

		private IEnumerator NewTurnAllEntities()
		{
			// Iterating from the end keeps the index valid if an instance leaves its party during
			// its NewTurn.
			for (int i = _playerParty.Instances.Count - 1; i >= 0; i--)
			{
				yield return _playerParty.Instances[i].NewTurn();
			}
			for (int i = _enemyParty.Instances.Count - 1; i >= 0; i--)
			{
				yield return _enemyParty.Instances[i].NewTurn();
			}
			foreach (var vehicle in TacticMap.Vehicles)
			{
				vehicle.NewTurn();
			}
		}

		private IEnumerator TryRevealFlow()
		{
			// When blocked, callers get null instead of the post-process enumerator.
			if (_blockedRevealFlow) return null;
			return _revealRoomFlow.PostProcess();
		}

		private IEnumerator ClearHoles()
		{
			// Runs at once; the null return only lets callers yield on it.
			JumpOverGraphComputer.ClearHoles(TacticMap);
			return null;
		}

		private void UpdateSelectableCharacters()
		{
			_playerCharacters.SafeSynchronize(_playerParty.AllInstances);
		}
	}
}
