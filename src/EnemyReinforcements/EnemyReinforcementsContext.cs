/*
 * Holds the enemy reinforcement plan for the next turn: how many spawns are expected, whether they
 * are replaced by incubators, and a list of node and enemy-id entries. The context creates its
 * data lazily on first access. Setting the spawn count clears the entries and notifies listeners.
 * SetData fills the entries from a node-to-sheet dictionary, and PoolSpawns rebuilds that
 * dictionary by resolving coordinates through a graph and ids through a sheets table. Save hands
 * out the live data object, while Restore and Clear swap it and notify listeners through
 * TryCallUpdateCallbackOrDelay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine.Tilemaps;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.GUI;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.EnemyReinforcements
{
    /// <summary>
    /// Serializable state for the plan; the count and the entries are kept separately, so they can
    /// disagree.
    /// </summary>
    [Serializable]
    public class EnemyReinforcementsData
    {
        public int spawnsForNextTurn;
        public bool replaceByIncubators;
        public List<EnemyReinforcementSpawnEntry> entries = new List<EnemyReinforcementSpawnEntry>(10);

        public void Set(Dictionary<Node, EnemySheet> data)
        {
            // Clearing first makes Set a full replacement rather than an append.
            entries.Clear();

            // A mismatch is only logged; the entries are still filled from whatever was received.
            if (data.Count != spawnsForNextTurn)
                Debug.LogError($"{nameof(EnemyReinforcementsContext)} expected {spawnsForNextTurn} spawns but received {data.Count}!");

            foreach (var kvp in data)
                entries.Add(new EnemyReinforcementSpawnEntry(kvp.Key, kvp.Value));
        }
    }

    [Serializable]
    public class EnemyReinforcementSpawnEntry
    {
        /// <summary>
        /// Stored as NullableNode so the entry keeps the node's coordinates, which PoolSpawns later
        /// resolves back to a graph node.
        /// </summary>
        public NullableNode node;
        /// <summary>
        /// Only the sheet's UniqueId is kept; PoolSpawns looks it up again through
        /// EnemySheetsTable.GetSheet.
        /// </summary>
        public string enemyId;

        public EnemyReinforcementSpawnEntry(Node node, EnemySheet enemy)
        {
            this.node = new NullableNode(node);
            enemyId = enemy.UniqueId;
        }
    }

    public class EnemyReinforcementsContext : ILockableUpdateable
    {
        /// <summary>
        /// Not serialized with the context; it is created lazily through SaveData or set by
        /// Restore.
        /// </summary>
        [NonSerialized] private EnemyReinforcementsData _data;

        /// <summary>
        /// If Restore was given null, the next access here replaces it with fresh, empty data.
        /// </summary>
        private EnemyReinforcementsData SaveData => _data ??= new();

        public int SpawnsNextTurn => SaveData.spawnsForNextTurn;

        public bool ReplaceByIncubators => SaveData.replaceByIncubators;

        public void SetSpawnsForNextTurn(int spawns)
        {
            // Changing the count drops previously chosen spawns until SetData is called again.
            SaveData.entries.Clear();
            SaveData.spawnsForNextTurn = spawns;
            this.TryCallUpdateCallbackOrDelay();
        }

        public void SetData(Dictionary<Node, EnemySheet> spawns)
        {
            SaveData.Set(spawns);
        }

        public PoolableDictionary<Node, EnemySheet> PoolSpawns(TacticMapGraph graph, EnemySheetsTable enemiesTable, out Dictionary<Node, EnemySheet> spawns)
        {
            // The returned pooled object backs the spawns dictionary, so the caller holds it for
            // as long as spawns is used.
            var poolableDictionary = PoolableDictionary<Node, EnemySheet>.Pool(out spawns);
            foreach (var entry in SaveData.entries)
            {
                var node = graph.GetNodeByCoordinates(entry.node.coordinates);
                var sheet = enemiesTable.GetSheet(entry.enemyId);
                // Indexer assignment: if two entries resolve to the same node, the later entry
                // wins.
                spawns[node] = sheet;
            }

            return poolableDictionary;
        }

        public void SetReplaceByIncubators(bool replace)
        {
            SaveData.replaceByIncubators = replace;
        }

        private Action _onUpdateCallback;

        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            // true adds the callback, false removes it.
            if (toggle)
                _onUpdateCallback += callback;
            else
                _onUpdateCallback -= callback;
        }

        public void CallUpdateCallback()
        {
            _onUpdateCallback?.Invoke();
        }

        public EnemyReinforcementsData Save()
        {
            // Returns the live instance, so later changes to the context also change the object
            // that was returned.
            return SaveData;
        }

        public void Restore(EnemyReinforcementsData data)
        {
            _data = data;
            this.TryCallUpdateCallbackOrDelay();
        }

        public void Clear()
        {
            _data = new EnemyReinforcementsData();
            this.TryCallUpdateCallbackOrDelay();
        }
    }
}
