/*
 * Drives the host's game through text commands such as "endturn" and "click x y" and checks each
 * room rule from outside: reinforcements planned and then spawned, a timed room that drops and
 * kills what stands on it, and an exit objective that is won or lost. Each test builds its own
 * Game, with an option string such as "--exit" choosing the mission, or none for the default one.
 * The using declaration disposes it. Small helpers read the reinforcement context through the flow
 * by field name, turn its saved entries into cells, and read the SpawnsNextTurn panel, so the
 * tests can compare the plan, the view and the spawned units.
 */
using System.Linq;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.EnemyReinforcements;
using Rentetor.ValleLia.TacticMap.Flow;
using TacticMap.Host;
using TMPro;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The rooms' own rules through the host's missions: enemy reinforcements, a room of limited duration, an exit to
    /// reach.
    /// </summary>
    public class RoomTests
    {
        /// <summary>
        /// The flow holds a reference under the field "_enemyReinforcements", and its Object is the
        /// live context. Both Planned and the SpawnsNextTurn checks read the context through this
        /// helper.
        /// </summary>
        private static EnemyReinforcementsContext Reinforcements(Game game) =>
            game.Flow.Get<EnemyReinforcementsContextReference>("_enemyReinforcements").Object;

        /// <summary>The cells planned for the next turn's reinforcements.</summary>
        private static Vector2Int[] Planned(Game game) =>
            Reinforcements(game).Save().entries.Select(e => new Vector2Int(e.node.coordinates.x, e.node.coordinates.y)).ToArray();

        /// <summary>The panel's flag (the count shown) and its count.</summary>
        private static (bool shown, string count) View(Game game)
        {
            // Single throws unless exactly one BoolTarget named SpawnsNextTurn exists in the
            // mission UI, inactive ones included. Its value is the flag telling whether the count
            // is shown.
            var view = game.Mission.Ui.GetComponentsInChildren<BoolTarget>(true).Single(t => t.name == "SpawnsNextTurn");
            // The text named Count is searched with inactive children included, so it is read even
            // while the panel is hidden.
            return (view.GetValue(), view.GetComponentsInChildren<TMP_Text>(true).Single(t => t.name == "Count").text);
        }

        /// <summary>
        /// Counts only the living enemies, unlike the plain count in
        /// RoomWithoutReinforcementsPlansNoneAndNoEnemyArrives.
        /// </summary>
        private static int EnemiesAlive(Game game) => game.Enemies.Count(e => e.Alive);

        #region Jobs

        [Fact]
        public void ReinforcementAnnouncedByTheViewArrivesOnItsPointAtTheNextTurnsStart()
        {
            using var game = new Game("--reinforcements");
            game.Deploy();
            // The reinforcements mission starts with 2 enemies alive, and the view announces 1
            // arrival for the next turn.
            Assert.Equal((true, "1"), View(game));
            // Assert.Single also returns the one planned cell, which must be one of the builder's
            // reinforcement cells.
            var point = Assert.Single(Planned(game));
            Assert.Contains(point, MissionBuilder.ReinforcementCells);
            Assert.Equal(2, EnemiesAlive(game));

            game.Do("endturn");

            // After the turn ends, the enemy on the announced cell is the arrival: a Grunt that
            // starts with 0 attack points.
            var arrived = game.EnemyAt(point.x, point.y);
            Assert.True(arrived.Alive);
            Assert.Equal("Grunt", arrived.Sheet.name);
            Assert.Equal(0, arrived.AttackPoints);
            Assert.Equal(3, EnemiesAlive(game));
            // 3 alive: none more is planned, and the view hides its count.
            Assert.False(View(game).shown);
            Assert.Empty(Planned(game));
            // Play is back with the player in the Idle state, and the host has recorded no faults.
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void TimedRoomOpensTheNextRoomByItselfThenDropsAtTheEndOfItsLastTurnKillingWhatStandsOnIt()
        {
            using var game = new Game("--timed-room");
            // A single endturn reveals the next room by itself, so the revealed list holds the
            // current room and then the next one, in that order.
            game.Deploy().Do("endturn");
            var rooms = game.Flow.TilemapGraph.RevealedRooms;
            Assert.Equal(new[] { MissionBuilder.RoomId, MissionBuilder.NextRoomId }, rooms.Select(r => r.Id));
            // Kept so the end of the test can check that this Grunt is the only enemy to survive
            // the drop.
            var depotGrunt = game.EnemyAt(12, 3);

            game.Do("endturn");
            // The turn counter now equals the room's turn limit, yet the room is still there and
            // the squad is alive. So the drop waits for the end of that last turn.
            Assert.Equal(MissionBuilder.TimedRoomTurns, game.Flow.Turns);
            Assert.Contains(rooms, r => r.Id == MissionBuilder.RoomId);
            Assert.All(game.Mission.PlayerParty.AllInstances, unit => Assert.True(unit.Alive));
            // The yard has tilted after each of the player's turns.
            Assert.Equal(2, game.Log.Split('\n').Count(l => l.Contains("roomTiltSfx")));

            // Ending the last turn drops the room.
            game.Do("endturn");

            // Only the next room stays revealed, and the player's spawn cell no longer has a node.
            Assert.Equal(new[] { MissionBuilder.NextRoomId }, rooms.Select(r => r.Id));
            Assert.Null(game.Flow.TacticMap.GetNodeAt2DCoordinates(MissionBuilder.PlayerSpawnCells[0]));
            Assert.All(game.Mission.PlayerParty.AllInstances, unit => Assert.False(unit.Alive));
            // Every player unit, the jeep's armor and the prisoner are lost with the room, which
            // ends the mission in defeat.
            Assert.Equal(new[] { depotGrunt }, game.Enemies.Where(e => e.Alive));
            Assert.Equal(0, game.Jeep.CurrentArmor);
            Assert.False(game.Prisoner.Alive);
            Assert.Equal(EMissionStatus.Defeat, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void UnitOnTheExitSquareWithNoRoomBehindItWinsTheReachTheExitMission()
        {
            using var game = new Game("--exit");
            // The first click selects the Ranger and the second moves it to (5, 1). After endturn
            // the main objective is still ongoing.
            game.Deploy().Do("click 1 1", "click 5 1", "endturn");
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);
            // TryFormat builds the objective text from the builder's unit count and turn limit.
            Assert.True(game.Mission.Evaluator.TryFormat(game.Flow.Objectives.MainObjective, null, out var text));
            Assert.Equal($"Bring {MissionBuilder.UnitsToBring} unit(s) to the exit within {MissionBuilder.ExitTurns} turns", text);

            // The unit is deselected first, so the click on (5, 1) selects the Ranger again. Its
            // move to (7, 2) on the exit square ends the mission at once, with no further room
            // revealed.
            game.Do("action deselect", "click 5 1", "click 7 2");

            Assert.Equal(new Vector2Int(7, 2), Game.Cell(game.Player("Ranger")));
            Assert.Single(game.Flow.TilemapGraph.RevealedRooms);
            Assert.Equal("End", game.State);
            Assert.Equal(EObjectiveStatus.Completed, game.Flow.Objectives.MainStatus);
            Assert.Equal(EMissionStatus.Victory, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        #endregion

        #region Rules

        [Fact]
        public void ReinforcementsArriveAtMostTheTurnsCapAndOnlyUpToTheLivingEnemiesCap()
        {
            using var game = new Game("--reinforcements");
            // The config on the room prefab is changed before Deploy, so the cap of 4 living
            // enemies applies from the first plan on.
            var config = game.Mission.RoomPrefab.GetComponent<Room>().Get<EnemyReinforcementsConfig>("_reinforcements");
            config.Set("_maxEnemiesAlive", 4);
            game.Deploy();
            // 2 alive, room for 2 more: 1 a turn.
            var first = Assert.Single(Planned(game));

            // With 2 alive and a cap of 4, one arrival comes each turn: 3 after this turn.
            game.Do("endturn");
            Assert.Equal(3, EnemiesAlive(game));
            Assert.True(game.EnemyAt(first.x, first.y).Alive);
            // The other point: the first is taken by the Grunt that arrived there.
            var second = Assert.Single(Planned(game));
            // The second plan uses the other reinforcement cell, because the first one is now
            // occupied.
            Assert.NotEqual(first, second);

            game.Do("endturn");
            Assert.Equal(4, EnemiesAlive(game));
            Assert.True(game.EnemyAt(second.x, second.y).Alive);
            // With 4 alive the cap is reached: nothing is counted and nothing is planned.
            Assert.Equal(0, Reinforcements(game).SpawnsNextTurn);
            Assert.Empty(Planned(game));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void RoomWithoutReinforcementsPlansNoneAndNoEnemyArrives()
        {
            // Game() without an option builds the default mission, whose room plans no
            // reinforcements.
            using var game = new Game();
            game.Deploy();
            Assert.Equal(0, Reinforcements(game).SpawnsNextTurn);

            game.Do("endturn");

            // Counts every enemy, living or not, so no spawn at all may have happened.
            Assert.Equal(2, game.Enemies.Count());
            Assert.Equal(0, Reinforcements(game).SpawnsNextTurn);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ExitMissionIsLostOnceItsTurnsHaveRunOutWhileAUnitIsLeft()
        {
            using var game = new Game("--exit");
            game.Deploy();

            // Each endturn within the limit comes back to Idle: the mission is not lost while
            // turns remain.
            for (int turn = 1; turn <= MissionBuilder.ExitTurns; turn++)
            {
                game.Do("endturn");
                Assert.Equal("Idle", game.State);
            }

            // The turn past the last: the enemies' phase ends on the objective failed.
            Assert.Equal(MissionBuilder.ExitTurns + 1, game.Flow.Turns);
            // This endturn comes on the turn past the limit. It ends the mission while a unit is
            // still alive, so the defeat comes from the failed objective and not from the squad
            // being wiped out.
            game.Do("endturn");

            Assert.Equal("End", game.State);
            Assert.Contains(game.Mission.PlayerParty.AllInstances, unit => unit.Alive);
            Assert.Equal(EObjectiveStatus.Failed, game.Flow.Objectives.MainStatus);
            Assert.Equal(EMissionStatus.Defeat, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        #endregion
    }
}
