using System.Collections.Generic;
using System.Text;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Attack;
using UnityEngine;

namespace TacticMap.Host
{
    /// <summary>
    /// The boss as the report and the map show it: its cells, its health and the weapon its turn left it with.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>The map's boss, if it has one (the map keeps it to itself: read as it holds it).</summary>
        public BossInstance Boss => _mission.Flow.TacticMap == null ? null : Internal<BossInstance>(_mission.Flow.TacticMap, "Boss");

        /// <summary>The boss's line of the report: its node, the cells its body covers and its health.</summary>
        private void ReportBoss(StringBuilder text)
        {
            var boss = Boss;
            if (boss == null)
            {
                return;
            }

            var cell = CellText(boss.CurrentNode);
            var life = boss.Alive ? $"HP {boss.HealthPoints}/{boss.MaxHealthPoints}" : "dead";
            text.AppendLine($"Boss: {boss.DisplayName} at {cell} covering {BossCells().Count} cells, {life}");
        }

        /// <summary>The cells the boss's body covers, which the map marks B (b once it is dead).</summary>
        private List<Vector2Int> BossCells()
        {
            var cells = new List<Vector2Int>();
            var boss = Boss;
            if (boss == null || boss.CurrentNode == null)
            {
                return cells;
            }

            var nodes = new List<Node>();
            boss.FillNodes(_mission.Flow.TacticMap, nodes);
            foreach (var node in nodes)
            {
                var cell = new Vector2Int(node.Coordinates.x, node.Coordinates.y);
                if (!cells.Contains(cell))
                {
                    cells.Add(cell);
                }
            }

            return cells;
        }

        /// <summary>
        /// Marks the boss's cells, and the free cells an announced hit (the charged death ray) will strike with '!'.
        /// </summary>
        private void MarkBoss(Dictionary<Vector2Int, char> marks)
        {
            foreach (var cell in BossCells())
            {
                marks[cell] = Boss.Alive ? 'B' : 'b';
            }

            if (!_mission.States.TryGetValue("EnemyTurn", out var enemyTurn))
            {
                return;
            }

            foreach (var hit in enemyTurn.Get<DelayedHitsListValue>("_delayedHits").Hits)
            {
                foreach (var node in hit.nodes)
                {
                    var cell = new Vector2Int(node.Coordinates.x, node.Coordinates.y);
                    if (!marks.ContainsKey(cell))
                    {
                        marks[cell] = '!';
                    }
                }
            }
        }
    }
}
