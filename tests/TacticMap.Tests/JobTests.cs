/*
 * Each test builds a fresh Game, plays it with host commands through Game.Do, and checks units,
 * map and flow against the layout constants of the host's MissionBuilder. Commands run in order,
 * and each one acts on the state the previous one left. A click on a unit selects it, and a later
 * click on a cell moves it or aims it. The test then reads the flow's state name, turn count and
 * objective statuses. Every test asserts that the log holds no [Exception] or [Error] line.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// One test per job of the game, played on the host's mission with the host's commands.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// Deploy's first click, on (1,1), puts the Ranger on spawn cell 0, and its second click,
        /// on (1,3), puts the Gunner on spawn cell 1.
        /// </summary>
        private static readonly Vector2Int RangerStart = MissionBuilder.PlayerSpawnCells[0];
        private static readonly Vector2Int GunnerStart = MissionBuilder.PlayerSpawnCells[1];

        [Fact]
        public void MissionStartsFromTheRoomsTilemapWithTheSquadDeployedOnTurnOne()
        {
            using var game = new Game();
            var map = game.Flow.TacticMap;
            // The scan runs one cell past each edge of the room, from -1 to RoomSize, so a node
            // found outside the room fails as surely as one missing inside.
            for (int x = -1; x <= MissionBuilder.RoomSize; x++)
            {
                for (int y = -1; y <= MissionBuilder.RoomSize; y++)
                {
                    var node = map.GetNodeAt2DCoordinates(new Vector2Int(x, y));
                    var inRoom = x >= 0 && y >= 0 && x < MissionBuilder.RoomSize && y < MissionBuilder.RoomSize;
                    // The two booleans must agree: a cell has a node exactly when it lies inside
                    // the room.
                    Assert.True(inRoom == (node != null), $"cell ({x},{y})");
                    if (node != null)
                    {
                        Assert.Equal(new Vector3Int(x, y, 0), node.Coordinates);
                        // A node must also be found again from its world position, so the
                        // coordinate and position lookups agree.
                        Assert.Same(node, map.GetNode(node.Position));
                    }
                }
            }

            // Both sides are ordered by x so the order in which the party lists its units does not
            // matter.
            Assert.Equal(MissionBuilder.EnemySpawnCells.OrderBy(c => c.x), game.Enemies.Select(e => Game.Cell(e).Value).OrderBy(c => c.x));
            // IsAssist is passed as a predicate: no spawned enemy may be an assisting unit.
            Assert.DoesNotContain(game.Enemies, game.Mission.EnemyParty.IsAssist);
            // Before Deploy the flow waits in PlaceUnits; the two deploy clicks and start bring it
            // to Idle on turn 1.
            Assert.Equal("PlaceUnits", game.State);

            game.Deploy();

            Assert.Equal(RangerStart, Game.Cell(game.Player("Ranger")));
            Assert.Equal(GunnerStart, Game.Cell(game.Player("Gunner")));
            Assert.Equal(1, game.Flow.Turns);
            Assert.True(game.Flow.IsPlayerTurn);
            Assert.Equal("Idle", game.State);
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void UnitWalksItsPathSpendingMovementPointsAndCellsOutOfRangeAreRefused()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");

            // The first click selects the Ranger and enters Movement. (6,1) is five cells from
            // (1,1), beyond its 4 points, so the second click leaves it in place and still in
            // Movement.
            game.Do("click 1 1", "click 6 1");
            Assert.Equal("Movement", game.State);
            Assert.Equal(RangerStart, Game.Cell(ranger));
            Assert.Equal(4, ranger.MovementPoints);
            Assert.DoesNotContain(new Vector2Int(6, 1), game.ShownRange);
            // (3,2) is three steps from (1,1), which is inside the shown range.
            Assert.Contains(new Vector2Int(3, 2), game.ShownRange);

            // Pointing at the cell makes the path reference hold a path to it, which the next
            // lines read.
            game.Do("point 3 2");
            Assert.True(game.Mission.PathReference.TryGetPath(ranger, out var path));
            var cells = path.path.Nodes.Select(n => new Vector2Int(n.Coordinates.x, n.Coordinates.y)).ToList();
            Assert.Equal(RangerStart, cells.First());
            Assert.Equal(new Vector2Int(3, 2), cells.Last());
            // Four nodes are the start cell plus three steps, the shortest route over a Manhattan
            // distance of 3.
            Assert.Equal(4, cells.Count);
            // Zip pairs each node with the next one, so every step must move exactly one cell,
            // with no diagonal and no jump.
            Assert.All(cells.Zip(cells.Skip(1)), step => Assert.Equal(1, Game.Distance(step.First, step.Second)));

            // Walk submits at the pointed cell and records each cell the Ranger stands on, which
            // must match the planned path node for node.
            var walked = game.Walk(ranger);

            Assert.Equal(cells, walked);
            // Three steps cost three of the four points.
            Assert.Equal(4 - 3, ranger.MovementPoints);
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void AttackDealsTheWeaponsDamageAndATargetAtZeroHitPointsDies()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            var grunt = game.EnemyAt(5, 2);

            // The Ranger moves to (1,2), in line with the Grunt at (5,2), and attacks it. The
            // Grunt's 6 HP drop by 4, and the Ranger's only attack point is spent.
            game.Do("click 1 1", "click 1 2", "action attack", "click 5 2");

            Assert.Equal(6 - 4, grunt.HP);
            Assert.True(grunt.Alive);
            Assert.Equal(0, ranger.AttackPoints);

            // The Gunner moves to (3,2) and attacks the same Grunt; the Grunt's 2 remaining HP do
            // not survive the hit.
            game.Do("click 1 3", "click 3 2", "action attack", "click 5 2");

            Assert.True(grunt.HP <= 0);
            Assert.False(grunt.Alive);
            // A dead unit leaves the map and drops out of the party's Instances list.
            Assert.Null(grunt.CurrentNode);
            Assert.DoesNotContain(grunt, game.Mission.EnemyParty.Instances);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void EndingTheTurnLetsTheEnemiesActThenGivesThePlayerTurnTwoWithFreshPoints()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            var inReach = game.EnemyAt(5, 2);
            var farther = game.EnemyAt(6, 5);
            // One step from (1,1) to (1,2) leaves the Ranger 3 of its 4 points; turn 2 must put
            // them back to 4.
            game.Do("click 1 1", "click 1 2");
            Assert.Equal(3, ranger.MovementPoints);

            game.Do("endturn");

            // The Grunt in line with the Ranger shoots it from where it stands (a Grunt's rifle deals 3); the other walks
            // (3 points at most) nearer the squad.
            Assert.Equal(new Vector2Int(5, 2), Game.Cell(inReach));
            Assert.Equal(10 - 3, ranger.HP);
            // The farther Grunt must have moved at least one cell and at most three cells from
            // (6,5).
            Assert.InRange(Game.Distance(new Vector2Int(6, 5), Game.Cell(farther).Value), 1, 3);
            // ToSquad is the distance from a cell to the nearest living player unit, so the next
            // check holds only if the Grunt moved nearer the squad, not merely away from its
            // start.
            int ToSquad(Vector2Int cell) => game.Mission.PlayerParty.Instances.Min(p => Game.Distance(cell, Game.Cell(p).Value));
            Assert.True(ToSquad(Game.Cell(farther).Value) < ToSquad(new Vector2Int(6, 5)));
            // After the enemies' turn the counter reads 2, and the player acts again from Idle
            // with 4 movement points and 1 attack point.
            Assert.Equal(2, game.Flow.Turns);
            Assert.True(game.Flow.IsPlayerTurn);
            Assert.Equal("Idle", game.State);
            Assert.Equal(4, ranger.MovementPoints);
            Assert.Equal(1, ranger.AttackPoints);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void KillingEveryEnemyWinsTheMission()
        {
            using var game = new Game();
            game.Deploy();
            // On turn 1 the Ranger shoots the Grunt at (5,2) from (3,2), and the Gunner closes to
            // (4,3) before the turn ends.
            game.Do("click 1 1", "click 3 2", "action attack", "click 5 2");
            game.Do("click 1 3", "click 4 3", "endturn");
            // On turn 2 the Ranger still stands on (3,2), so clicking that cell selects it and it
            // shoots (5,2) again without moving.
            game.Do("click 3 2", "action attack", "click 5 2");

            // One enemy left keeps the main objective OnGoing, so victory can come only with the
            // last kill.
            Assert.Single(game.Mission.EnemyParty.Instances);
            Assert.Equal("Idle", game.State);
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);

            // The Gunner's shotgun (6) kills the last Grunt from a free cell in line with it, at most 2 cells away.
            var target = Game.Cell(game.Mission.EnemyParty.Instances.Single()).Value;
            var gunner = game.Player("Gunner");
            var from = Game.Cell(gunner).Value;
            game.Do($"click {from.x} {from.y}");
            // Taken reads the host's printed map, so the line check below treats units and props
            // as they are drawn.
            var taken = game.Taken();
            // Clear holds for an adjacent cell, or for a cell two away whose middle cell is free.
            // Halving the summed coordinates finds that middle cell exactly because both cells
            // share a row or column. For example, from (3,2) to a target at (5,2) the middle cell
            // is (4,2).
            bool Clear(Vector2Int c) => Game.Distance(c, target) == 1 || !taken.Contains(new Vector2Int((c.x + target.x) / 2, (c.y + target.y) / 2));
            // The Gunner's own cell is appended so it can shoot without moving. First takes the
            // first such cell that is in line with the target, at most 2 away and clear, and
            // throws if there is none.
            var spot = game.ShownRange.Append(from).First(c => (c.x == target.x || c.y == target.y) && Game.Distance(c, target) <= 2 && Clear(c));
            // The Gunner moves only when the chosen spot differs from the cell it stands on.
            if (spot != from)
            {
                game.Do($"click {spot.x} {spot.y}");
            }

            game.Do("action attack", $"click {target.x} {target.y}");

            Assert.Empty(game.Mission.EnemyParty.Instances);
            // The last death puts the flow in End, and the evaluator reports Victory.
            Assert.Equal("End", game.State);
            Assert.Equal(EMissionStatus.Victory, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void LosingEveryUnitLosesTheMission()
        {
            using var game = new Game();
            game.Deploy();

            // Ending turns without acting lets the enemies wear the squad down. The loop stops at
            // End, and the cap of 10 turns keeps a stalled game from looping forever, so it fails
            // the assertions below instead.
            for (int turn = 0; turn < 10 && game.State != "End"; turn++)
            {
                // The mission must still be OnGoing before each end turn, so a defeat reported too
                // early fails here.
                Assert.Equal(EMissionStatus.OnGoing, game.Mission.Evaluator.GetMissionStatus());
                game.Do("endturn");
            }

            Assert.Equal("End", game.State);
            // AllInstances still lists the dead units, so every unit of the party must be dead.
            Assert.All(game.Mission.PlayerParty.AllInstances, unit => Assert.False(unit.Alive));
            Assert.Equal(EMissionStatus.Defeat, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void UnitNextToTheLeverPullsIt()
        {
            using var game = new Game();
            game.Deploy();
            // The lever cell starts with an Interactible prop module on it.
            var lever = game.Flow.TacticMap.GetNodeAt2DCoordinates(MissionBuilder.LeverCell);
            Assert.True(game.Flow.TacticMap.TryFindPropModule(lever, out Interactible _));

            // The Gunner walks to (2,5) and then clicks the next cell, (2,6), which pulls the
            // lever.
            game.Do("click 1 3", "click 2 5", "click 2 6");

            // Once pulled, the prop is no longer interactible; it stays as an obstacle whose tile
            // is the pulled lever.
            Assert.False(game.Flow.TacticMap.TryFindPropModule(lever, out Interactible _));
            Assert.True(game.Flow.TacticMap.TryFindPropModule(lever, out Obstacle obstacle));
            Assert.Equal("Lever (pulled)", obstacle.GetProp().Tile.name);
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void RangerRalliesAnAllyInLineThenWalksTheThreeCellsItsEnthusiasmGives()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            // Its one move spent (1 point left), the Ranger selected again does not enter movement.
            game.Do("click 1 1", "click 2 3", "action deselect", "click 2 3");
            Assert.Equal(1, ranger.MovementPoints);
            Assert.Equal("Idle", game.State);

            // The special action shows the cells in line with the Ranger at (2,3), up to two away
            // in each of the four directions.
            game.Do("action special");
            Assert.Equal("SpecialAction", game.State);
            var cross = new[] { (0, 3), (1, 3), (3, 3), (4, 3), (2, 1), (2, 2), (2, 4), (2, 5) }.Select(c => new Vector2Int(c.Item1, c.Item2));
            Assert.Equal(new HashSet<Vector2Int>(cross), game.ShownAction);
            // The Gunner stands on (1,3), inside that cross, so clicking it rallies the Gunner and
            // spends the Ranger's attack point.
            game.Do("click 1 3");

            Assert.Equal(0, ranger.AttackPoints);
            Assert.Equal("Idle", game.State);
            // Selected again, the Ranger now enters movement. (4,4) is three steps from (2,3),
            // which is what the rally's enthusiasm allows, where before only one point was left.
            game.Do("action deselect", "click 2 3", "click 4 4");
            Assert.Equal(new Vector2Int(4, 4), Game.Cell(ranger));
            // With those three points spent, the Ranger selected again stays in Idle.
            game.Do("action deselect", "click 4 4");
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void GunnersBlastIsAShotgunAttackAimedAsASpecialAction()
        {
            using var game = new Game();
            game.Deploy();
            var gunner = game.Player("Gunner");
            var grunt = game.EnemyAt(5, 2);
            // The Gunner moves to (3,2), two cells in line with the Grunt at (5,2), and its
            // special action shows the Grunt among the attack cells.
            game.Do("click 1 3", "click 3 2", "action special");
            Assert.Equal("SpecialAction", game.State);
            Assert.Contains(new Vector2Int(5, 2), game.ShownAttack);

            // Clicking the Grunt fires the blast, and one hit kills it: the shotgun's 6 damage
            // against the Grunt's 6 HP.
            game.Do("click 5 2");

            Assert.False(grunt.Alive);
            Assert.Equal(0, gunner.AttackPoints);
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void UnitEntersTheJeepNextToItLeavesItAndDrivesItOnTheJeepsOwnPoints()
        {
            using var game = new Game();
            game.GunnerToTheYard();
            var gunner = game.Player("Gunner");
            var jeep = game.Jeep;

            // From (1,6) the Gunner steps to (1,7) and then clicks the jeep at (0,7), boarding it.
            // The unit and the vehicle now point at each other, and the Gunner stands on the
            // vehicle's cell.
            game.Do("click 1 6", "click 1 7", "click 0 7");
            Assert.Same(jeep, gunner.Vehicle);
            Assert.Same(gunner, jeep.Occupant);
            Assert.Equal(MissionBuilder.VehicleCell, Game.Cell(gunner));

            // Clicking a free cell next to the jeep leaves it, and both links are cleared.
            game.Do("click 1 7");
            Assert.Null(gunner.Vehicle);
            Assert.Null(jeep.Occupant);
            Assert.Equal(new Vector2Int(1, 7), Game.Cell(gunner));

            // The Gunner has spent its move (2 points left): the jeep drives 3 cells on its own points, and burns fuel.
            game.Do("click 0 7", "action deselect", "click 0 7", "click 0 4");
            // The drive from (0,7) to (0,4) covers 3 cells: the jeep's points fall from 5 to 2 and
            // its fuel from 20 to 19.
            Assert.Same(gunner, jeep.Occupant);
            Assert.Equal(new Vector2Int(0, 4), Game.Cell(gunner));
            // The jeep's own node must move with it, so it is checked apart from the occupant's
            // cell.
            Assert.Equal(new Vector3Int(0, 4, 0), jeep.CurrentNode.Coordinates);
            Assert.Equal(5 - 3, jeep.MovementPoints);
            Assert.Equal(20 - 1, jeep.CurrentFuel);
            Assert.Empty(game.Faults);
            // The range cache kept a path of its own for each cell the jeep can reach, the one the drive walked.
            Assert.DoesNotContain("Cached Path does not match cached CanWalk", game.Log);
        }

        [Fact]
        public void UnitNextToThePrisonerFreesItAndCompletesTheSecondaryObjective()
        {
            using var game = new Game();
            game.GunnerToTheYard();
            // The secondary objective stays OnGoing until the prisoner is freed.
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.SecondaryStatus);

            // The Gunner moves to (3,7), beside the prisoner at (4,7), and clicks it.
            game.Do("click 1 6", "click 3 7", "click 4 7");

            Assert.True(game.Prisoner.Rescued);
            // A freed prisoner no longer shows as taken on the printed map.
            Assert.DoesNotContain(MissionBuilder.PrisonerCell, game.Taken());
            Assert.Equal(EObjectiveStatus.Completed, game.Flow.Objectives.SecondaryStatus);
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void UnitOnTheExitSquareRevealsTheNextRoomWhoseCellsJoinTheMapAndAreWalkedOn()
        {
            // --next-room builds the yard with a second room behind its exit, which is not yet
            // revealed.
            using var game = new Game("--next-room");
            // Turn 1 moves the Ranger to (4,1) and the Gunner to (4,3) and then ends, so both
            // units have fresh points on turn 2.
            game.Deploy().Do("click 1 1", "click 4 1", "click 1 3", "click 4 3", "endturn");
            var map = game.Flow.TacticMap;
            // beyond is the next room's first column, at x equal to RoomSize, in the Ranger's row.
            var beyond = new Vector2Int(MissionBuilder.RoomSize, 1);
            // Before the reveal there is no node past the yard's edge, and only one room is
            // revealed.
            Assert.Null(map.GetNodeByCoordinates(new Vector3Int(beyond.x, beyond.y, 0)));
            Assert.Single(game.Flow.TilemapGraph.RevealedRooms);

            // The Gunner walks onto an exit square: the yard is complete, the room behind its exit is revealed.
            game.Do("action deselect", "click 4 3", "click 7 3");

            // Rooms are listed in the order they were revealed, the yard first.
            Assert.Equal(new[] { MissionBuilder.RoomId, MissionBuilder.NextRoomId }, game.Flow.TilemapGraph.RevealedRooms.Select(r => r.Id));
            // Every cell of the next room, shifted by RoomSize in x, must now have a node.
            for (int x = MissionBuilder.RoomSize; x < 2 * MissionBuilder.RoomSize; x++)
            {
                for (int y = 0; y < MissionBuilder.RoomSize; y++)
                {
                    Assert.NotNull(map.GetNodeByCoordinates(new Vector3Int(x, y, 0)));
                }
            }

            // The next room's enemy cells are given in that room's own coordinates, so RoomSize is
            // added to x.
            var enemy = MissionBuilder.NextRoomEnemyCells[0] + new Vector2Int(MissionBuilder.RoomSize, 0);
            Assert.True(game.EnemyAt(enemy.x, enemy.y).Alive);
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);

            // The Ranger, which has not moved this turn, walks across the rooms' border into the new room.
            game.Do("action deselect", "click 4 1");
            // From (4,1) the Ranger can reach (8,1), four cells east, across the border.
            Assert.Contains(beyond, game.ShownRange);
            game.Do("point 8 1");
            var walked = game.Walk(game.Player("Ranger"));

            // The step before the last must be the yard's last column, (7,1), so the walk crosses
            // the border in a straight line.
            Assert.Equal(new Vector2Int(7, 1), walked[walked.Count - 2]);
            Assert.Equal(beyond, walked.Last());
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }
    }
}
