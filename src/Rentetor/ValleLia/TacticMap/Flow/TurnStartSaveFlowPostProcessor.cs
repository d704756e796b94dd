using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    /// <summary>
    /// Saves the mission when a player turn starts (the last step of the turn's start), and puts that save back for a
    /// rewind.
    /// </summary>
    [CreateAssetMenu(fileName = "TurnStartSaveFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/TurnStartSaveFlowPostProcessor")]
    public class TurnStartSaveFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private TacticMapFactory _factory;
        [SerializeField] private CharacterParty _playerParty;
        [SerializeField] private CharacterParty _enemyParty;
        [SerializeField] private CanReviveComputer _canRevive;
        [SerializeField] private UnitsTrackedData _trackedData;
        [SerializeField] private AbilityUsesCount _abilityUsesCountTable;
        [SerializeField] private AbilitiesTable _abilitiesTable;
        [SerializeField] private EnemyReinforcementsContextReference _enemyReinforcements;
        [SerializeField] private AbstractBossTable _bossTable;
        [SerializeField] private BossInstanceReference _boss;
        [SerializeField] private ProvocationPostProcessor _provocation;

        [NonSerialized] private TurnStartData _save;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            Save();
            postProcess = null;
            return false;
        }

        private void Save()
        {
            var map = _flow.TacticMap;
            var save = new TurnStartData
            {
                rooms = Copy(map.RevealedRoomsContext.Rooms),
                turn = _flow.Turns,
                roomSeeds = map.RoomSeeds,
                boss = map.Boss.IsNotNull() ? _bossTable.Save(map, map.Boss) : default,
                reinforcements = _enemyReinforcements.Object?.Save(),
                trackedData = _trackedData.Save(),
                abilityUses = _abilityUsesCountTable.Save(),
                provocation = _provocation.Save(),
            };
            foreach (var unit in _playerParty.AllInstances)
            {
                (_playerParty.IsAssist(unit) ? save.assists : save.units).Add(UnitData(unit));
            }
            foreach (var unit in _enemyParty.AllInstances)
            {
                save.enemies.Add(new EnemyInstanceData(unit, map));
                save.enemyUnits.Add(UnitData(unit));
            }
            foreach (var vehicle in map.Vehicles)
            {
                save.vehicles.Add(new VehicleInstanceData(vehicle));
            }
            foreach (var prop in map.AllProps)
            {
                save.props.Add(new PropData(prop));
                save.propTiles.Add(prop.Tile);
            }
            foreach (var prisoner in map.Prisoners)
            {
                save.prisoners.Add(new PrisonerData(prisoner));
            }
            foreach (var miner in map.Miners)
            {
                save.miners.Add(new MinerData(miner));
            }
            _save = save;
        }

        private CharacterInstanceData UnitData(CharacterInstance unit)
        {
            return new CharacterInstanceData(unit, _canRevive.CanRevive(unit), _trackedData.TurnOfDeath(unit));
        }

        /// <summary>
        /// Puts the turn's start back: the rooms (which clears the map and both parties; the first room is recorded
        /// with the graph's turn, so that turn is first set to the room's reveal), the turn, the battle's seeds, the
        /// vehicles before the units that may sit in them, the squad, its assists, the enemies, the props (fallbacks
        /// first; those made in play get their tiles back), the prisoners, the miners, the boss and its hit points, the
        /// reinforcements, the tracked data (keeping the rewinds used), ability uses and provocations, then unblocks
        /// the view (the rooms' rebuild blocked it) and makes the player's units selectable again. Nothing happens before
        /// the first save.
        /// </summary>
        public IEnumerator Restore()
        {
            var save = _save;
            if (save == null)
            {
                yield break;
            }

            _flow.TilemapGraph.SetTurn(save.rooms[0].turnOfReveal);
            yield return _flow.RestoreGraph(_flow.TilemapGraph, Copy(save.rooms));
            _flow.RestoreTurns(save.turn);
            var map = _flow.TacticMap;
            var seeds = save.roomSeeds;
            map.SetUpSpawnParameters(seeds.seed, seeds.completionCount, seeds.regionsWonInRunCount, seeds.difficultyTable);
            var units = _factory.UnitFactory;

            foreach (var vehicle in save.vehicles)
            {
                yield return _factory.RestoreVehicle(map, vehicle);
            }

            var squad = _playerParty.GetValue;
            for (int i = 0; i < save.units.Count && i < squad.Count; i++)
            {
                squad[i].instanceData = save.units[i];
            }
            yield return units.SpawnPlayerParty(save.units.Count, EDirection.RIGHT, true, map);
            foreach (var assist in save.assists)
            {
                using var agent = PoolableWrapper<CharacterInstance>.Pool();
                yield return units.RestoreAssist(map, assist, agent);
            }

            var enemies = new List<CharacterMissionConfig>(save.enemies.Count);
            for (int i = 0; i < save.enemies.Count; i++)
            {
                enemies.Add(new CharacterMissionConfig { enemyData = save.enemies[i], instanceData = save.enemyUnits[i] });
            }
            _enemyParty.SetParty(enemies);
            yield return units.RestoreEnemyParty(map);

            foreach (var prop in save.props)
            {
                _factory.RestorePropFallbacks(map, prop);
            }
            for (int i = 0; i < save.props.Count; i++)
            {
                yield return _factory.RestoreProp(map, save.props[i], save.propTiles[i]);
            }
            foreach (var prisoner in save.prisoners)
            {
                yield return _factory.RestorePrisoner(map, prisoner);
            }
            foreach (var miner in save.miners)
            {
                yield return _factory.RestoreMiner(map, miner);
            }

            if (save.boss.hasBoss)
            {
                yield return _factory.RespawnBoss(map, save.boss);
                yield return map.Boss.Restore(save.boss, map);
                yield return _factory.RestoreBoss(map, save.boss);
                _boss.SetObject(map.Boss);
            }

            _enemyReinforcements.Object?.Restore(save.reinforcements);
            var trackedData = save.trackedData;
            trackedData.rewinds = _trackedData.UsedRewindsCount();
            _trackedData.Restore(trackedData);
            var parties = new List<CharacterParty> { _playerParty, _enemyParty };
            _abilityUsesCountTable.Restore(save.abilityUses, _abilitiesTable, map, parties);
            _provocation.Restore(save.provocation, parties);

            yield return _flow.TilemapGraph.AfterRevealRoom(false);
            yield return _flow.RestoreCharacters();
            yield return _flow.ForceSetParty();
        }

        /// <summary>
        /// The entries anew, so that rooms revealed later (which add transitions to them) leave the save as it was.
        /// </summary>
        private static List<MissionPathEntry> Copy(List<MissionPathEntry> entries)
        {
            return entries.ConvertAll(e =>
            {
                var copy = new MissionPathEntry(e.roomId, e.poolId, e.direction, e.turnOfReveal, e.removed, e.revealedFromRoomIndex, e.disjointedOffset);
                copy.transitions.AddRange(e.transitions);
                return copy;
            });
        }
    }
}
