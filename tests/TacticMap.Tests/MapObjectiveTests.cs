/*
 * Each test builds a Game whose --objective or --secondary option names a map objective type,
 * plays it with host commands, and reads the main or secondary status from the flow's objectives.
 * Main is shorthand for the main status. Some tests also check the host's Report and Ui text, or
 * the mission's evaluator. Every test ends by asserting the log holds no fault.
 */
using System.Linq;
using Rentetor.ValleLia.TacticMap.Flow;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The objectives that read the map (--objective TYPE, --secondary TYPE): the props they put on the yard, played
    /// with the host's commands to each of their ends.
    /// </summary>
    public class MapObjectiveTests
    {
        private static EObjectiveStatus Main(Game game) => game.Flow.Objectives.MainStatus;

        [Fact]
        public void ShootingTheBarrelsCountsThemUpToAVictory()
        {
            using var game = new Game("--objective", "destroyProps");
            // The Ranger shoots the barrel at (4,1) from where it stands; one barrel of two leaves
            // the objective OnGoing.
            game.Deploy().Do("click 1 1", "action attack", "point 4 1", "click 4 1", "wait");
            Assert.Equal(EObjectiveStatus.OnGoing, Main(game));
            // Carriage returns are stripped from the report, so the check holds with either line
            // ending.
            Assert.Contains("Objective: Destroy 2 barrels (OnGoing)\n  1/2 destroyed", game.Driver.Report().Replace("\r", ""));
            Assert.Contains("Progress: \"Destroy 2 barrels: 1/2 destroyed\"", game.Driver.Ui());

            // The Gunner shoots the second barrel, at (1,5), from (1,3); the second destruction
            // completes the objective and wins the mission.
            game.Do("action deselect", "click 1 3", "action attack", "point 1 5", "click 1 5", "wait");
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Equal(EMissionStatus.Victory, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void TheTowerShotDownLeavesItsRuins()
        {
            using var game = new Game("--objective", "destroyTower");
            // One shot from (3,2) at the tower on (3,5) is not enough to complete the objective.
            game.Deploy().Do("click 1 1", "click 3 2", "action attack", "point 3 5", "click 3 5", "wait");
            Assert.Equal(EObjectiveStatus.OnGoing, Main(game));

            // The Gunner's shot from (3,3) brings the tower down, and the report then shows its
            // ruins as a prop on the same cell.
            game.Do("action deselect", "click 1 3", "click 3 3", "action attack", "click 3 5", "wait");
            Assert.Contains("Prop: Tower ruins at (3,5)", game.Driver.Report());
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void TheTruckIsDestroyedWhenTheBossDies()
        {
            using var game = new Game("--objective", "destroyTruck");
            // On turn 1 the Ranger shoots (5,4) from (2,4) and the Gunner moves to (3,2); the
            // objective is still OnGoing afterwards.
            game.Deploy().Do("click 1 1", "click 2 4", "action attack", "click 5 4", "click 1 3", "click 3 2", "endturn");
            Assert.Equal(EObjectiveStatus.OnGoing, Main(game));

            // Over turns 2 and 3 both units keep shooting (5,4); only after the last of these hits
            // does the objective complete.
            game.Do("click 3 2", "click 4 1", "click 5 1", "click 2 4", "action attack", "click 5 4", "endturn");
            game.Do("click 2 4", "action attack", "click 5 4", "click 4 1", "click 5 2", "action attack", "click 5 4");
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Empty(game.Faults);
        }

        /// <summary>
        /// The Ranger uses the prop at (2,1), then the Gunner the one at (2,3): one bomb defused is enough for
        /// defusingXBombs; all the bombs, or all the antennas switched on, take both.
        /// </summary>
        [Theory]
        [InlineData("defusingXBombs", EObjectiveStatus.Completed)]
        [InlineData("defusingAllBombs", EObjectiveStatus.OnGoing)]
        [InlineData("activateAntennas", EObjectiveStatus.OnGoing)]
        public void UsingThePropsNextToTheSquadDecidesIt(string type, EObjectiveStatus afterOne)
        {
            // The theory data supplies the objective type, and afterOne is the status expected
            // once the first prop is used.
            using var game = new Game("--objective", type);
            // The Ranger at (1,1) clicks the adjacent prop at (2,1) to use it.
            game.Deploy().Do("click 1 1", "click 2 1", "wait");
            Assert.Equal(afterOne, Main(game));

            // The Gunner at (1,3) uses the prop at (2,3), after which each of the three types must
            // be complete.
            game.Do("action deselect", "click 1 3", "click 2 3", "wait");
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Empty(game.Faults);
        }

        /// <summary>The tent as a secondary objective: a shot that leaves it under its minimum fails it at once.</summary>
        [Fact]
        public void TheTentUnderItsMinimumFailsTheSecondaryObjective()
        {
            using var game = new Game("--secondary", "tentHp");
            game.Deploy();
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.SecondaryStatus);

            // The Ranger moves to (0,1) and shoots at (0,5); that one shot fails the secondary
            // objective.
            game.Do("click 1 1", "click 0 1", "action attack", "point 0 5", "click 0 5", "wait");
            Assert.Equal(EObjectiveStatus.Failed, game.Flow.Objectives.SecondaryStatus);
            Assert.Empty(game.Faults);
        }

        /// <summary>The example's victory with the tent shot once by a Grunt (8 to 5): it completes with the main one.</summary>
        [Fact]
        public void TheTentKeptCompletesWithTheMainObjective()
        {
            using var game = new Game("--secondary", "tentHp");
            // On turn 1 the Ranger shoots the Grunt at (5,2) from (3,2) and the Gunner moves to
            // (4,3); during the enemies' turn the tent takes its one Grunt shot.
            game.Deploy().Do("click 1 1", "click 3 2", "action attack", "point 5 2", "click 5 2", "click 1 3", "click 4 3", "endturn");
            // On turn 2 the Ranger attacks (5,2) again and the Gunner's special blast at (4,5)
            // finishes the fight; the tent, still above its minimum, completes the secondary
            // objective.
            game.Do("action attack", "click 5 2", "click 4 3", "action special", "click 4 5");
            Assert.Equal(EObjectiveStatus.Completed, game.Flow.Objectives.SecondaryStatus);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void CommunicationsHoldWhileTheTentStands()
        {
            using var game = new Game("--objective", "reestablishCommunications");
            // After two turns pass without any action, the report counts 0 turns left.
            game.Deploy().Do("endturn", "endturn");
            Assert.Contains("0 turn(s) left", game.Driver.Report());
            // The Ranger then uses the prop at (2,1), which completes the objective.
            game.Do("action deselect", "click 1 1", "click 2 1", "wait");
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void TheAntennaCallsAGruntByTheTentAndCommunicationsFailWithTheTent()
        {
            using var lost = new Game("--objective", "reestablishCommunications");
            // Moving the Gunner to (0,3) brings in one more Grunt: exactly one enemy ends up one
            // cell from TentCell, and there are three enemies in all.
            lost.Deploy().Do("click 1 3", "click 0 3", "wait");
            Assert.Single(lost.Enemies, e => Game.Cell(e) is Vector2Int cell
                && Mathf.Abs(cell.x - MissionBuilder.TentCell.x) + Mathf.Abs(cell.y - MissionBuilder.TentCell.y) == 1);
            Assert.Equal(3, lost.Enemies.Count());

            // Two end turns later the objective has failed.
            lost.Do("endturn", "endturn");
            Assert.Equal(EObjectiveStatus.Failed, Main(lost));
            Assert.Empty(lost.Faults);
        }

        /// <summary>The Ranger takes the crystal at (5,4), then reaches the exit with it, or dies holding it.</summary>
        [Fact]
        public void TheCrystalsHolderDecidesIt()
        {
            using var game = new Game("--objective", "explorerCristal");
            // The first deploy click, on (1,3), places the Ranger and the second places the Gunner
            // on (1,1). The Ranger then walks to (5,3) and clicks (5,4) to take the crystal.
            game.Do("click 1 3", "click 1 1", "start", "click 1 3", "click 5 3", "wait", "click 5 4", "wait", "endturn");
            // The report still places the crystal at (5,4) and names the Ranger as its holder.
            Assert.Contains("Crystal at (5,4) (held by 0 Ranger Players)", game.Driver.Report());
            Assert.Equal(EObjectiveStatus.OnGoing, Main(game));
            // Carrying the crystal to (7,3) completes the objective.
            game.Do("action deselect", "click 5 3", "click 7 3", "wait");
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void TheCrystalFailsWithItsHolder()
        {
            using var lost = new Game("--objective", "explorerCristal");
            // The same start with a second end turn leaves the crystal's holder dead, and the
            // objective fails.
            lost.Do("click 1 3", "click 1 1", "start", "click 1 3", "click 5 3", "wait", "click 5 4", "wait", "endturn", "endturn");
            Assert.False(lost.Player("Ranger").Alive);
            Assert.Equal(EObjectiveStatus.Failed, Main(lost));
            Assert.Empty(lost.Faults);
        }
    }
}
