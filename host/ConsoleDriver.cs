/*
 * Turns console commands into the input the game's scripts read, runs engine frames, and writes
 * what the game reached as text. Each command that changes the game follows the same order: it
 * stores a pointer target or clicks an input action or button, runs a few frames so the scripts
 * see it, settles until the flow rests in a state that waits for the player, and then writes
 * Report. The one piece of state shared across commands is the aimed node, which every frame loop
 * projects to the screen again before each frame. Report and Map read the mission's parties,
 * props, painters and graph, partly through reflection, and call the boss, miner, escort, room and
 * prop helpers to add their lines and marks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rentetor.Tools.FSM;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace TacticMap.Host
{
    /// <summary>
    /// Turns the host's commands into the input the scripts read (the pointer over a cell, the named input actions, the
    /// buttons of the interface), runs frames, and reports the state the game reaches.
    /// </summary>
    public partial class ConsoleDriver
    {
        /// <summary>Frames run after an input so the scripts see it, then as long as the flow is still busy.</summary>
        private const int InputFrames = 3;
        /// <summary>
        /// Upper bound on the frames Settle and SettleCamera run, so a flow that never rests in a
        /// player state, or a camera that never reaches its target, still hands control back; the
        /// report is then written from wherever the game stopped.
        /// </summary>
        private const int MaxSettleFrames = 20000;
        /// <summary>
        /// Consecutive frames Settle needs in one unchanged player state before it returns; a state
        /// the flow only passes through for fewer frames does not end the wait.
        /// </summary>
        private const int StableFrames = 10;

        /// <summary>The states where the game waits for the player.</summary>
        private static readonly HashSet<string> PlayerStates = new HashSet<string> { "Idle", "PlaceUnits", "Movement", "Attack", "SpecialAction", "Interact", "InteractTarget", "ExitVehicle", "StrategicAsset", "End" };

        /// <summary>
        /// The running game as the driver reaches it: the flow, its states, input actions, buttons,
        /// parties, camera and UI all come from here.
        /// </summary>
        private readonly Mission _mission;
        /// <summary>
        /// Where every answer goes, including the banner and speech lines printed while frames run.
        /// </summary>
        private readonly System.IO.TextWriter _output;
        /// <summary>
        /// The node the pointer is kept over. Only Point assigns it, and only with a node found on
        /// the map, so once set it stays until another cell is pointed at.
        /// </summary>
        private Node _aim;

        public ConsoleDriver(Mission mission, System.IO.TextWriter output)
        {
            _mission = mission;
            _output = output;
        }

        /// <summary>
        /// Set by quit or exit; nothing here clears it.
        /// </summary>
        public bool Quit { get; private set; }

        #region Commands

        public static string Help => string.Join(Environment.NewLine,
            "Commands (cells are the map's x y coordinates, shown by 'state'):",
            "  state | s                  the turn, the flow's state, the units, the selection, the mission status",
            "  map                        the map: P player unit, E enemy, B boss, W miner, o prop (C crate, M mine, F flame,",
            "                             Q quicksand, T trampoline), V empty vehicle, R prisoner, = exit square, ! cell an",
            "                             announced hit strikes, * shown movement range, + shown attack, # shown special",
            "                             action range",
            "  point X Y                  moves the pointer over the cell",
            "  click X Y                  points at the cell, then clicks (submit) there; a click on a prop, a vehicle or",
            "                             a prisoner next to the selected unit uses, enters or frees it, and a click on a",
            "                             free cell next to the unit's vehicle leaves it there",
            "  submit | cancel            the submit (left click) and cancel (right click) inputs where the pointer is",
            "  action NAME                performs a named input action: attack (attack mode with the equipped",
            "                             weapon), special (the unit's special action), undo (the latest move),",
            "                             deselect, cancel, submit",
            "  start                      clicks the start button once the squad is deployed",
            "  endturn                    clicks the end-turn button",
            "  rewind                     clicks the rewind button: the turn goes back to its start, while rewinds are left",
            "  wait [N]                   runs N frames (default: until the game waits for the player and the camera rests)",
            "  ui                         what the interface shows: texts, images, buttons, bars, items, banners",
            "  uiclick NAME               clicks the interface's button of that name",
            "  squad N                    clicks the N-th unit of the squad bar (from 1), which selects it",
            "  zoom in|out                one notch of the camera's zoom (pixels per unit)",
            "  pan DX DY                  holds the camera's move stick at (DX, DY) for a second",
            "  camera                     the camera rig's position, where it is heading, the pixels per unit",
            "  gui [LABEL [#N]]           the controls the debug GUI drew (admin window, debug labels); with a label,",
            "                             clicks the control with it (the N-th of those with it)",
            "  help | quit");

        /// <summary>
        /// Runs one command line. Commands that change the game call Settle after their input, so
        /// the report they write shows the game waiting for the player again.
        /// </summary>
        public void Execute(string line)
        {
            // Tabs and repeated spaces both separate words, and empty entries are dropped, so
            // "click  3   4" still reads as three words.
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines and lines whose first word starts with # do nothing, so a file of
            // commands can carry notes.
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                return;
            }

            // Only the command word is lowered. Its arguments keep their case: uiclick compares
            // the name exactly with the object's name, while Press matches action names without
            // case.
            var command = words[0].ToLowerInvariant();
            switch (command)
            {
                case "help":
                case "?":
                    _output.WriteLine(Help);
                    break;
                case "quit":
                case "exit":
                    Quit = true;
                    break;
                case "state":
                case "s":
                    _output.Write(Report());
                    break;
                case "map":
                    _output.Write(Map());
                    break;
                case "point":
                    // point moves the pointer and settles, but unlike click it writes no report.
                    if (TryCell(words, out var pointCell))
                    {
                        Point(pointCell);
                        Settle();
                    }
                    break;
                case "click":
                    if (TryCell(words, out var clickCell))
                    {
                        // The pointer is placed first, with its own input frames, so the hover has
                        // reached the scripts before Submit is pressed on that cell.
                        Point(clickCell);
                        Press("Submit");
                        Settle();
                        _output.Write(Report());
                    }
                    break;
                case "submit":
                case "cancel":
                    Press(command == "submit" ? "Submit" : "Cancel");
                    Settle();
                    _output.Write(Report());
                    break;
                case "action":
                    if (words.Length < 2)
                    {
                        _output.WriteLine("action needs a name: " + string.Join(", ", _mission.Actions.Keys));
                        break;
                    }
                    Press(words[1]);
                    Settle();
                    _output.Write(Report());
                    break;
                case "start":
                    // start is one of the mission's LButtons, while endturn and rewind are plain
                    // Buttons. A disabled button prints a note and runs no frames, but Settle and
                    // the report still follow.
                    ClickLButton("start");
                    Settle();
                    _output.Write(Report());
                    break;
                case "endturn":
                    ClickButton("endturn");
                    Settle();
                    _output.Write(Report());
                    break;
                case "rewind":
                    ClickButton("rewind");
                    Settle();
                    _output.Write(Report());
                    break;
                case "ui":
                    _output.Write(Ui());
                    break;
                case "uiclick":
                    if (words.Length < 2)
                    {
                        _output.WriteLine("uiclick needs a button's name (see 'ui')");
                        break;
                    }
                    UiClick(words[1]);
                    Settle();
                    _output.Write(Report());
                    break;
                case "squad":
                    if (words.Length < 2 || !int.TryParse(words[1], out var squadNumber))
                    {
                        _output.WriteLine("squad needs the unit's place in the squad bar: squad N");
                        break;
                    }
                    Squad(squadNumber);
                    Settle();
                    _output.Write(Report());
                    break;
                case "zoom":
                case "pan":
                case "camera":
                    // The camera commands settle the camera only, not the flow, and print the
                    // camera report instead of the state report.
                    CameraCommand(command, words);
                    break;
                case "gui":
                    // The whole line is passed on, not the split words, because a control's label
                    // may hold spaces.
                    Gui(line);
                    break;
                case "wait":
                    // With a count, exactly that many frames run and nothing is settled, so a
                    // state the flow passes through can be caught; a count of zero or less runs
                    // none. Without a count, the flow settles first and the camera after it.
                    if (words.Length > 1 && int.TryParse(words[1], out var frames))
                    {
                        RunFrames(frames);
                    }
                    else
                    {
                        Settle();
                        SettleCamera();
                    }
                    _output.Write(Report());
                    break;
                default:
                    _output.WriteLine($"Unknown command '{words[0]}'. Type 'help'.");
                    break;
            }
        }

        /// <summary>
        /// Reads X and Y from the second and third words. If either is missing or is not an
        /// integer, it prints the usage with the command word as typed and leaves cell at its
        /// default.
        /// </summary>
        private bool TryCell(string[] words, out Vector2Int cell)
        {
            cell = default;
            if (words.Length < 3 || !int.TryParse(words[1], out var x) || !int.TryParse(words[2], out var y))
            {
                _output.WriteLine($"{words[0]} needs a cell: {words[0]} X Y");
                return false;
            }

            cell = new Vector2Int(x, y);
            return true;
        }

        #endregion

        #region Input

        /// <summary>
        /// Puts the pointer over the cell's node, as the mouse over the screen would: the screen position of the node
        /// through the main camera, given to the pointer device and to the point action.
        /// </summary>
        public void Point(Vector2Int cell)
        {
            // Before the map exists there is no graph, so every cell is reported as missing.
            var graph = _mission.Flow.TacticMap;
            var node = graph != null ? NodeAt(graph, cell) : null;
            if (node == null)
            {
                _output.WriteLine($"No cell {cell.x} {cell.y} on the map.");
                return;
            }

            // Only the target is stored here. The pointer itself moves in Aim, which RunFrames
            // calls before each of its frames.
            _aim = node;
            RunFrames(InputFrames);
        }

        /// <summary>
        /// Keeps the pointer over the cell last pointed at, as the player's eye follows it: its screen position is
        /// taken again before each frame, since the camera may have moved.
        /// </summary>
        private void Aim()
        {
            if (_aim == null)
            {
                return;
            }

            // The node's elevated position goes through the mission's camera every time, so after
            // a pan or a zoom the pointer lands on the same cell at its new screen place.
            var screen = _mission.Camera.WorldToScreenPoint(_aim.ElevatedPosition);
            Pointer.current.SetPosition(screen);
            // The pointer device and the Point action get the same screen position; the action is
            // set only if the mission has one by that name.
            if (_mission.Actions.TryGetValue("Point", out var point))
            {
                point.SetValue<Vector2>(screen);
            }
        }

        /// <summary>Presses and releases a named input action; the scripts see it on the next frame.</summary>
        public void Press(string name)
        {
            // The name is matched against the mission's action names without case, and the stored
            // key is used from here on; "action undo" finds an action keyed "Undo".
            var action = _mission.Actions.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase));
            if (action == null)
            {
                _output.WriteLine($"No input action '{name}'. Actions: {string.Join(", ", _mission.Actions.Keys)}");
                return;
            }

            var inputAction = _mission.Actions[action];
            // A disabled action is not clicked and no frames run; Execute still settles and
            // reports.
            if (!inputAction.enabled)
            {
                _output.WriteLine($"(nothing listens to '{action}' now)");
                return;
            }

            inputAction.Click();
            RunFrames(InputFrames);
        }

        /// <summary>
        /// Clicks a named Button through its pointer-click handler, as the pointer would, but only
        /// while it is interactable.
        /// </summary>
        public void ClickButton(string name)
        {
            // The name must be a key of the mission's Buttons; Execute passes only "endturn" and
            // "rewind".
            var button = _mission.Buttons[name];
            if (!button.interactable)
            {
                _output.WriteLine($"(the {name} button is disabled now)");
                return;
            }

            button.OnPointerClick(new PointerEventData());
            RunFrames(InputFrames);
        }

        /// <summary>
        /// The same as ClickButton for the mission's LButtons; Execute passes only "start".
        /// </summary>
        public void ClickLButton(string name)
        {
            var button = _mission.LButtons[name];
            if (!button.Interactable)
            {
                _output.WriteLine($"(the {name} button is disabled now)");
                return;
            }

            button.Click();
            RunFrames(InputFrames);
        }

        #endregion

        #region Frames

        /// <summary>
        /// Runs exactly count frames, with no check of the flow's state, keeping the pointer aimed
        /// and printing each banner or speech line that changed.
        /// </summary>
        public void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Aim, run, watch: Settle and SettleCamera repeat the same three steps, so the
                // pointer and the watched banners behave alike whichever loop runs the frames.
                Aim();
                EngineLoop.RunFrame();
                WatchBanners();
            }
        }

        /// <summary>
        /// Runs frames until the game waits for the player: the flow rests in a player state for a few frames.
        /// </summary>
        public void Settle()
        {
            // Example: frames in states null, Idle, Idle and so on. The first Idle frame finds
            // last still null and leaves stable at 0, and each later Idle frame adds one, so the
            // loop ends after 11 Idle frames in a row.
            int stable = 0;
            string last = null;
            for (int i = 0; i < MaxSettleFrames && stable < StableFrames; i++)
            {
                Aim();
                EngineLoop.RunFrame();
                WatchBanners();
                var current = CurrentStateName();
                // A frame in transition (null), a change of state, or a state outside PlayerStates
                // sets the count back to zero.
                stable = current != null && current == last && PlayerStates.Contains(current) ? stable + 1 : 0;
                last = current;
            }
        }

        /// <summary>
        /// The flow's state is the first enabled entry in the enumeration order of the mission's
        /// States; null means none is enabled, which Report writes as "(in transition)".
        /// </summary>
        public string CurrentStateName()
        {
            foreach (var pair in _mission.States)
            {
                if (pair.Value != null && pair.Value.enabled)
                {
                    return pair.Key;
                }
            }

            return null;
        }

        #endregion

        #region Report

        /// <summary>
        /// The state report. It writes a heading, the objectives, the rooms and their rules, both
        /// parties, the boss, the miners, props, vehicles and prisoners, then the selection, the
        /// pointer and what the painters currently show.
        /// </summary>
        public string Report()
        {
            var flow = _mission.Flow;
            var text = new StringBuilder();
            var state = CurrentStateName();
            // Example: with Turns 3 and IsPlayerTurn false this reads "turn 3, enemy phase". The
            // End state overrides any turn count, and Turns 0 means the first turn has not begun.
            var turn = state == "End" ? "mission over" : flow.Turns > 0 ? $"turn {flow.Turns}, {(flow.IsPlayerTurn ? "player" : "enemy")} phase" : "before the first turn";
            text.AppendLine($"== {turn}; flow state: {state ?? "(in transition)"}; mission: {MissionStatus()}");

            var objective = flow.Objectives?.MainObjective;
            if (objective != null)
            {
                text.AppendLine($"Objective: {_mission.ObjectiveFormatter.Format(objective)} ({flow.Objectives.MainStatus})");
                // A details line is written only when the formatter gives one, indented under its
                // objective.
                if (_mission.ObjectiveFormatter.TryFormatDetails(objective, out var details))
                {
                    text.AppendLine($"  {details}");
                }
            }

            var secondary = flow.Objectives?.SecondaryObjective;
            if (secondary != null)
            {
                text.AppendLine($"Secondary objective: {_mission.ObjectiveFormatter.Format(secondary)} ({flow.Objectives.SecondaryStatus})");
                if (_mission.ObjectiveFormatter.TryFormatDetails(secondary, out var details))
                {
                    text.AppendLine($"  {details}");
                }
            }

            void Units(string title, CharacterParty party)
            {
                text.AppendLine(title);
                foreach (var unit in party.AllInstances)
                {
                    text.AppendLine("  " + Describe(unit));
                }
            }

            var rooms = _mission.TilemapGraph.RevealedRooms;
            var exits = ExitSquares();
            // With a single revealed room and no exit squares the rooms line is left out, since it
            // would add nothing.
            if (rooms.Count > 1 || exits.Count > 0)
            {
                text.AppendLine($"Rooms: {string.Join(", ", rooms.Select(r => r.Id))}");
            }

            if (exits.Count > 0)
            {
                text.AppendLine($"Exit squares: {string.Join(" ", exits.Select(c => $"({c.x},{c.y})"))} ('map' marks them =)");
            }

            // RoomRules writes nothing before the map exists or once the flow has reached End.
            RoomRules(text);

            Units("Player units:", _mission.PlayerParty);
            Units("Enemy units:", _mission.EnemyParty);
            ReportBoss(text);
            ReportMiners(text);
            foreach (var prop in Props())
            {
                text.AppendLine($"Prop: {prop.Tile?.name ?? "?"} at ({prop.Origin.Coordinates.x},{prop.Origin.Coordinates.y}){PropState(prop)}");
            }

            foreach (var vehicle in _mission.Vehicles.GetValue)
            {
                var node = vehicle.CurrentNode;
                // A vehicle with no node is still listed, written "(destroyed)"; its driver is the
                // occupant's id, or "empty".
                var cell = node != null ? $"({node.Coordinates.x},{node.Coordinates.y})" : "(destroyed)";
                var driver = vehicle.Occupant != null ? vehicle.Occupant.UniqueId : "empty";
                text.AppendLine($"Vehicle: {vehicle.Sheet.DisplayName} at {cell} armor {vehicle.CurrentArmor}/{vehicle.MaxArmor} fuel {vehicle.CurrentFuel} MP {vehicle.MovementPoints}, {driver}");
            }

            foreach (var prisoner in _mission.Prisoners.GetValue)
            {
                var node = prisoner.CurrentNode;
                var cell = node != null ? $"({node.Coordinates.x},{node.Coordinates.y})" : "(gone)";
                // Rescued is checked before Alive, so a freed prisoner reads "rescued" whatever
                // its Alive says.
                text.AppendLine($"Prisoner: {prisoner.Sheet.UniqueId} at {cell} {(prisoner.Rescued ? "rescued" : prisoner.Alive ? "held" : "killed")}");
            }

            var selected = _mission.SelectedCharacter.Object;
            text.AppendLine($"Selected: {(selected != null ? selected.UniqueId : "none")}");
            var hovered = _mission.HoveredNode.Object;
            if (hovered != null)
            {
                text.AppendLine($"Pointer over: ({hovered.Coordinates.x},{hovered.Coordinates.y})");
            }

            // The path is read only in the Movement state, for a selected unit whose path has a
            // target; its cells are listed in the path's order.
            if (selected != null && CurrentStateName() == "Movement" && _mission.PathReference.TryGetPath(selected, out var path) && path.Target != null)
            {
                text.AppendLine($"Path shown: {string.Join(" ", path.path.Nodes.Select(n => $"({n.Coordinates.x},{n.Coordinates.y})"))}");
            }

            // Only counts are written here; Map places the cells themselves.
            var range = ShownRange();
            if (range.Count > 0)
            {
                text.AppendLine($"Range shown: {range.Count} cells ('map' marks them *)");
            }

            var attack = ShownAttack();
            if (attack.Count > 0)
            {
                text.AppendLine($"Attack shown: {attack.Count} cells ('map' marks them +)");
            }

            // AttackPreview returns an empty string when no attack is aimed, so nothing is added
            // then.
            text.Append(AttackPreview());

            var action = ShownAction();
            if (action.Count > 0)
            {
                text.AppendLine($"Special action range shown: {action.Count} cells ('map' marks them #)");
            }

            return text.ToString();
        }

        /// <summary>
        /// The main objective's status while the mission goes on; once the flow has reached its end, the outcome: a
        /// victory when the mission's evaluator gives one, else a defeat (the squad is lost, or the defeat activator was
        /// asked directly, as the admin window's cheat does).
        /// </summary>
        public string MissionStatus()
        {
            var objectives = _mission.Flow.Objectives;
            if (objectives == null)
            {
                // Objectives are still null before the flow has set up the mission.
                return "not started";
            }

            if (CurrentStateName() == "End")
            {
                // Only the evaluator's Victory reads as Victory; any other status at End reads as
                // Defeat.
                return _mission.Evaluator.GetMissionStatus() == Rentetor.ValleLia.TacticMap.Flow.EMissionStatus.Victory ? "Victory" : "Defeat";
            }

            return objectives.MainStatus.ToString();
        }

        /// <summary>A node's cell as the report writes it, "(x,y)", or "(not placed)".</summary>
        private static string CellText(Node node) => node != null ? $"({node.Coordinates.x},{node.Coordinates.y})" : "(not placed)";

        /// <summary>
        /// One unit's report line, in padded columns: the id to 20 characters, the cell to 12 and
        /// the life to 7. Example: a live unit with 8 HP shows "HP 8" padded to seven characters,
        /// then MP, AP, the weapon's name or "-", the vehicle it rides and its adrenaline and
        /// statuses.
        /// </summary>
        private static string Describe(CharacterInstance unit)
        {
            var cell = CellText(unit.CurrentNode);
            var weapon = unit.EquippedWeapon != null && unit.EquippedWeapon.Sheet != null ? unit.EquippedWeapon.Sheet.DisplayName : "-";
            var life = unit.Alive ? $"HP {unit.HP}" : "dead";
            var vehicle = unit.Vehicle != null ? $" in {unit.Vehicle.Sheet.DisplayName}" : "";
            return $"{unit.UniqueId,-20} at {cell,-12} {life,-7} MP {unit.MovementPoints} AP {unit.AttackPoints} weapon {weapon}{vehicle}{Effects(unit)}";
        }

        /// <summary>
        /// The cells the map's movement range painter marks: its tile markers in use.
        /// </summary>
        public List<Vector3Int> ShownRange() => PaintedCells(_mission.RangePainters);

        /// <summary>The active props of the map (the map's props are the scripts' own business: read as they hold them).</summary>
        private IEnumerable<Prop> Props()
        {
            var graph = _mission.Flow.TacticMap;
            if (graph == null)
            {
                return Enumerable.Empty<Prop>();
            }

            // The graph keeps its props in a non-public property, read through Internal.
            var props = Internal<IEnumerable<Prop>>(graph, "Props");
            // Kept: active props with a tile that either carries props of its own or alters the
            // terrain. Sorting by x, then y, puts them in the same order for Report and for Map,
            // and ToList takes a snapshot.
            return props.Where(p => p.Active && p.Tile != null && (p.Tile.HasProps || IsTerrainAlteration(p))).OrderBy(p => p.Origin.Coordinates.x).ThenBy(p => p.Origin.Coordinates.y).ToList();
        }

        /// <summary>
        /// The map's node on the cell, null when the cell is not on the map. The nodes of a room not revealed yet (made
        /// to preview it) share the cells' lookup, so only the graph's own count.
        /// </summary>
        private static Node NodeAt(TacticMapGraph graph, Vector2Int cell)
        {
            var nodes = new List<Node>();
            // Several nodes can sit at one pair of 2D coordinates; the first the graph fills in is
            // the one taken.
            graph.FillNodesAt2dCoordinates(cell, nodes);
            return nodes.FirstOrDefault();
        }

        /// <summary>A property the scripts keep to themselves, read as they hold it.</summary>
        private static T Internal<T>(object target, string property) =>
            (T)target.GetType().GetProperty(property, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

        /// <summary>The cells of the map's exit squares, where a unit leaves its room for the next one.</summary>
        private List<Vector2Int> ExitSquares()
        {
            var graph = _mission.Flow.TacticMap;
            // The exit zone is a non-public list of nodes; only their x and y are kept.
            return graph == null
                ? new List<Vector2Int>()
                : Internal<List<Node>>(graph, "ExitZone").Select(n => new Vector2Int(n.Coordinates.x, n.Coordinates.y)).ToList();
        }

        /// <summary>The cells the attack painters mark: the weapon's reach and the area the aimed attack hits.</summary>
        public List<Vector3Int> ShownAttack() => PaintedCells(_mission.AttackPainters);

        /// <summary>The cells the special action's painter marks: its range and valid targets.</summary>
        public List<Vector3Int> ShownAction() => PaintedCells(_mission.ActionPainters);

        /// <summary>
        /// The cells the painters mark: their tile markers in use.
        /// </summary>
        private static List<Vector3Int> PaintedCells(List<Component> painters)
        {
            // Each painter's pool is read by reflection: its "_pooler" field, the pool's
            // UsedCount, and GetUsed(i) for each used marker, whose Coordinates property may be
            // public or not. Markers the pool holds but is not using are not counted.
            var cells = new List<Vector3Int>();
            foreach (var painter in painters)
            {
                var pooler = painter.Get("_pooler");
                var count = (int)pooler.GetType().GetProperty("UsedCount").GetValue(pooler);
                var getUsed = pooler.GetType().GetMethod("GetUsed");
                for (int i = 0; i < count; i++)
                {
                    var feedback = getUsed.Invoke(pooler, new object[] { i });
                    var coordinates = (Vector3Int)feedback.GetType().GetProperty("Coordinates", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(feedback);
                    // A cell marked by two painters, or twice by one, is kept once, in first-seen
                    // order.
                    if (!cells.Contains(coordinates))
                    {
                        cells.Add(coordinates);
                    }
                }
            }

            return cells;
        }

        /// <summary>
        /// The map seen from above, x to the right and y up: '.' a cell, '*' a cell of the shown movement range, '+' a
        /// cell of the shown attack, 'P'/'E' a player or enemy unit, 'V' an empty vehicle, 'R' a prisoner to free, '=' an
        /// exit square. It spans the rooms joined so far.
        /// </summary>
        public string Map()
        {
            var graph = _mission.Flow.TacticMap;
            var text = new StringBuilder();
            if (graph == null)
            {
                return "(no map yet)" + Environment.NewLine;
            }

            // The painters' cells drop their z, so they match the map's 2D cells.
            var range = new HashSet<Vector2Int>(ShownRange().Select(c => new Vector2Int(c.x, c.y)));
            var attack = new HashSet<Vector2Int>(ShownAttack().Select(c => new Vector2Int(c.x, c.y)));
            var action = new HashSet<Vector2Int>(ShownAction().Select(c => new Vector2Int(c.x, c.y)));
            var marks = new Dictionary<Vector2Int, char>();
            // Marks are laid in passes, and each pass overwrites the ones before it: props,
            // vehicles, prisoners, miners, units, boss, escort. A unit standing on a prop's cell
            // shows P, an assist's S replaces its P, and MarkBoss writes '!' only where no mark
            // was laid.
            foreach (var prop in Props())
            {
                marks[new Vector2Int(prop.Origin.Coordinates.x, prop.Origin.Coordinates.y)] = PropMark(prop);
            }

            foreach (var vehicle in _mission.Vehicles.GetValue.Where(v => v.CurrentNode != null))
            {
                marks[new Vector2Int(vehicle.CurrentNode.Coordinates.x, vehicle.CurrentNode.Coordinates.y)] = 'V';
            }

            foreach (var prisoner in _mission.Prisoners.GetValue.Where(p => p.CurrentNode != null && !p.Rescued))
            {
                marks[new Vector2Int(prisoner.CurrentNode.Coordinates.x, prisoner.CurrentNode.Coordinates.y)] = 'R';
            }

            MarkMiners(marks);
            foreach (var unit in _mission.PlayerParty.AllInstances.Concat(_mission.EnemyParty.AllInstances))
            {
                var node = unit.CurrentNode;
                if (node != null)
                {
                    // Membership in the player party decides P or E; a dead unit's mark is lowered
                    // to p or e.
                    var isPlayer = _mission.PlayerParty.AllInstances.Contains(unit);
                    var mark = isPlayer ? 'P' : 'E';
                    marks[new Vector2Int(node.Coordinates.x, node.Coordinates.y)] = unit.Alive ? mark : char.ToLowerInvariant(mark);
                }
            }

            MarkBoss(marks);
            MarkEscort(marks);
            var exits = new HashSet<Vector2Int>(ExitSquares());
            // The map's extent: the rooms joined so far (a room revealed later lies beyond the first).
            var nodes = Internal<IEnumerable<Node>>(graph, "Nodes").ToList();
            // Example: if the joined rooms' nodes reach x 13 and RoomSize is at most 14, the width
            // is 14 columns, 0 to 13; the map is never narrower or lower than one room.
            var width = Math.Max(MissionBuilder.RoomSize, nodes.Max(n => n.Coordinates.x) + 1);
            var height = Math.Max(MissionBuilder.RoomSize, nodes.Max(n => n.Coordinates.y) + 1);
            // Rows run from the highest y down, so y grows upward on screen.
            for (int y = height - 1; y >= 0; y--)
            {
                text.Append($"{y} ");
                for (int x = 0; x < width; x++)
                {
                    var cell = new Vector2Int(x, y);
                    // Order of precedence for each cell: a blank where the graph has no node, then
                    // any mark, then special action '#', attack '+', movement range '*', exit '=',
                    // and '.' for a plain cell.
                    char c = NodeAt(graph, cell) == null ? ' ' : marks.TryGetValue(cell, out var mark) ? mark : action.Contains(cell) ? '#' : attack.Contains(cell) ? '+' : range.Contains(cell) ? '*' : exits.Contains(cell) ? '=' : '.';
                    text.Append(c).Append(' ');
                }

                text.AppendLine();
            }

            text.Append("  ");
            for (int x = 0; x < width; x++)
            {
                // The footer writes only each column's last digit, so column 12 is labelled 2.
                text.Append(x % 10).Append(' ');
            }

            text.AppendLine();
            return text.ToString();
        }

        #endregion
    }
}
