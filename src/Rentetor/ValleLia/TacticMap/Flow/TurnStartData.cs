using System;
using System.Collections.Generic;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    /// <summary>
    /// The mission as a player turn started: the rooms revealed, the turn, the battle's seeds, the units (assists
    /// apart), the enemies (enemies[i] and enemyUnits[i] describe the same unit), vehicles, props (props[i] shows
    /// propTiles[i]), prisoners, miners, boss, reinforcements, tracked data and provocations.
    /// </summary>
    [Serializable]
    public class TurnStartData
    {
        public List<MissionPathEntry> rooms = new List<MissionPathEntry>();
        public int turn;
        public RoomSeedsConfig roomSeeds;
        public List<CharacterInstanceData> units = new List<CharacterInstanceData>();
        public List<CharacterInstanceData> assists = new List<CharacterInstanceData>();
        public List<EnemyInstanceData> enemies = new List<EnemyInstanceData>();
        public List<CharacterInstanceData> enemyUnits = new List<CharacterInstanceData>();
        public List<VehicleInstanceData> vehicles = new List<VehicleInstanceData>();
        public List<PropData> props = new List<PropData>();
        public List<MsTile> propTiles = new List<MsTile>();
        public List<PrisonerData> prisoners = new List<PrisonerData>();
        public List<MinerData> miners = new List<MinerData>();
        public BossData boss;
        public EnemyReinforcementsData reinforcements;
        public ExtraUnitsData trackedData;
        public AbilityUsesCountData abilityUses;
        public ProvocationData provocation;
    }
}
