using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using TacticMap.Host;
using UnityEngine;

namespace TacticMap.Tests
{
    /// <summary>
    /// A fresh mission built by the host's MissionBuilder and driven through the host's ConsoleDriver, as the start
    /// feeds typed commands; the game's log is kept to look for faults.
    /// </summary>
    public sealed class Game : IDisposable
    {
        private readonly TextWriter _out = Console.Out;
        private readonly TextWriter _error = Console.Error;
        private readonly StringWriter _log = new StringWriter();

        /// <param name="options">The host's mission options (--next-room: the yard, then the room behind its exit).</param>
        public Game(params string[] options)
        {
            // What the previous scene logs while it is torn down is not this game's.
            Console.SetOut(TextWriter.Null);
            Console.SetError(TextWriter.Null);
            EngineLoop.Reset();
            // The nodes' lookups are static and outlive a scene (those of a next room's preview stay registered): a game
            // starts with them empty, as the program does.
            Rentetor.ValleLia.Pathfinding.Node.NodesAtCoordinate.Clear();
            Rentetor.ValleLia.Pathfinding.Node.NodesAtBaseCoordinate.Clear();
            Rentetor.ValleLia.Pathfinding.Node.NodesAt2DCoordinate.Clear();
            Console.SetOut(_log);
            Console.SetError(_log);
            Mission = new MissionBuilder(options).Build();
            Driver = new ConsoleDriver(Mission, _log);
            Driver.Settle();
        }

        public Mission Mission { get; }
        public ConsoleDriver Driver { get; }
        public TacticMapFlowManager Flow => Mission.Flow;
        public string State => Driver.CurrentStateName();
        public string Log => _log.ToString();

        /// <summary>The exceptions and errors the game logged.</summary>
        public List<string> Faults => Log.Split('\n').Where(l => l.Contains("[Exception]") || l.Contains("[Error]")).ToList();

        /// <summary>Runs host commands, one a line.</summary>
        public Game Do(params string[] commands)
        {
            foreach (var command in commands)
            {
                Driver.Execute(command);
            }

            return this;
        }

        /// <summary>Deploys the Ranger on (1,1) and the Gunner on (1,3), then starts the mission.</summary>
        public Game Deploy() => Do("click 1 1", "click 1 3", "start");

        /// <summary>
        /// Deploys, walks the Gunner to (1,6), by the jeep (0,7) and two cells from the prisoner (4,7), and ends the turn:
        /// turn 2 starts with the Gunner there.
        /// </summary>
        public Game GunnerToTheYard() => Deploy().Do("click 1 3", "click 1 6", "endturn");

        public VehicleInstance Jeep => Mission.Vehicles.GetValue.Single();

        public PrisonerInstance Prisoner => Mission.Prisoners.GetValue.Single();

        public CharacterInstance Player(string sheet) => Mission.PlayerParty.AllInstances.Single(u => u.Sheet.name == sheet);

        public CharacterInstance EnemyAt(int x, int y) => Mission.EnemyParty.AllInstances.Single(u => Cell(u) == new Vector2Int(x, y));

        public IEnumerable<CharacterInstance> Enemies => Mission.EnemyParty.AllInstances;

        public static Vector2Int? Cell(CharacterInstance unit)
        {
            var node = unit.CurrentNode;
            return node == null ? (Vector2Int?)null : new Vector2Int(node.Coordinates.x, node.Coordinates.y);
        }

        /// <summary>The unit's statuses, with the turns left of a timed one.</summary>
        public static Dictionary<Status, int> Statuses(CharacterInstance unit)
        {
            var statuses = new Dictionary<Status, int>();
            unit.Statuses.FillStatuses(statuses);
            return statuses;
        }

        public static int Distance(Vector2Int a, Vector2Int b) => Mathf.Abs(a.x - b.x) + Mathf.Abs(a.y - b.y);

        /// <summary>
        /// Submits where the pointer is and runs frames until the flow rests again, listing each cell the unit stands on
        /// on the way.
        /// </summary>
        public List<Vector2Int> Walk(CharacterInstance unit)
        {
            var cells = new List<Vector2Int> { Cell(unit).Value };
            Driver.Press("Submit");
            for (int i = 0; i < 600 && (State == null || i < 10); i++)
            {
                var cell = Cell(unit).Value;
                if (cells[cells.Count - 1] != cell)
                {
                    cells.Add(cell);
                }

                Driver.RunFrames(1);
            }

            Driver.Settle();
            return cells;
        }

        /// <summary>The cells the host's map marks as taken: a unit, a prop, a vehicle, a prisoner.</summary>
        public HashSet<Vector2Int> Taken()
        {
            var taken = new HashSet<Vector2Int>();
            foreach (var line in Driver.Map().Split('\n').Select(l => l.TrimEnd('\r')))
            {
                var parts = line.Split(new[] { ' ' }, 2);
                if (parts.Length < 2 || !int.TryParse(parts[0], out var y) || line.StartsWith(" "))
                {
                    continue;
                }

                for (int x = 0; 2 * x < parts[1].Length; x++)
                {
                    if (!" .*+#=".Contains(parts[1][2 * x]))
                    {
                        taken.Add(new Vector2Int(x, y));
                    }
                }
            }

            return taken;
        }

        public HashSet<Vector2Int> ShownRange => Cells(Driver.ShownRange());
        public HashSet<Vector2Int> ShownAttack => Cells(Driver.ShownAttack());
        public HashSet<Vector2Int> ShownAction => Cells(Driver.ShownAction());

        private static HashSet<Vector2Int> Cells(IEnumerable<Vector3Int> cells) => new HashSet<Vector2Int>(cells.Select(c => new Vector2Int(c.x, c.y)));

        public void Dispose()
        {
            Console.SetOut(_out);
            Console.SetError(_error);
        }
    }
}
