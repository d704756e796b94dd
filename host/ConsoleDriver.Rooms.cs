using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;

namespace TacticMap.Host
{
    /// <summary>
    /// What the rooms' rules hold for the report: the enemy reinforcements planned for the next turn, the turns a room of
    /// limited duration has left, and when a room opens by itself.
    /// </summary>
    public partial class ConsoleDriver
    {
        private static readonly EDirection[] Directions = { EDirection.Up, EDirection.Down, EDirection.Left, EDirection.Right };

        private void RoomRules(StringBuilder text)
        {
            var flow = _mission.Flow;
            if (flow.TacticMap == null || CurrentStateName() == "End")
            {
                return;
            }

            var reinforcements = flow.Get<EnemyReinforcementsContextReference>("_enemyReinforcements").Object;
            if (reinforcements.SpawnsNextTurn > 0)
            {
                var cells = reinforcements.Save().entries.Select(e => $"({e.node.coordinates.x},{e.node.coordinates.y})");
                text.AppendLine($"Reinforcements next turn: {reinforcements.SpawnsNextTurn} at {string.Join(" ", cells)}");
            }

            // Before the mission starts, the rooms count from turn 1.
            var turn = flow.HasStarted ? flow.Turns : 1;
            var durations = new Dictionary<TacticMapRoom, int>();
            flow.FillRoomsWithFixedDuration(durations);
            foreach (var pair in durations)
            {
                text.AppendLine($"Timed room: {pair.Key.Id}, {pair.Value} turn(s) left (it drops at the end of turn {turn + pair.Value - 1})");
            }

            foreach (var room in _mission.TilemapGraph.RevealedRooms)
            {
                foreach (var direction in Directions)
                {
                    if (flow.HasExitTimer(room, direction, out var turnsLeft) && Internal<TacticMapRoom>(room, "NextRoom") == null)
                    {
                        text.AppendLine($"Automatic reveal: the room behind {room.Id} opens at the end of turn {turn + turnsLeft - 1}");
                    }
                }
            }
        }
    }
}
