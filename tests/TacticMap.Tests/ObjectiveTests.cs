using System;
using System.IO;
using System.Linq;
using Rentetor.Tools.IMGUI;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The objective types of --objective and --secondary, decided by the moves of the host's input files: the example
    /// (the squad kills both Grunts on turn 2, each one), turns.txt (the squad walks onto the exit squares, a third turn
    /// starts) and losses.txt (--guide: the admin window kills the Grunt of (6,5), then the Ranger, then the Gunner).
    /// </summary>
    public class ObjectiveTests
    {
        /// <summary>Plays the host's input file: its commands after the first ones skipped, up to a number of them.</summary>
        private static Game Play(Game game, string file, int skip = 0, int commands = int.MaxValue)
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "host", file)))
            {
                directory = directory.Parent;
            }

            var lines = File.ReadAllLines(Path.Combine(directory.FullName, "host", file))
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Skip(skip).Take(commands).ToArray();
            return game.Do(lines);
        }

        /// <summary>
        /// losses.txt up to a number of its commands; the admin window's toggles are shared by every game, so one an
        /// earlier game left on is not clicked off.
        /// </summary>
        private static Game Losses(int commands, params string[] options)
        {
            var game = Play(new Game(options), "losses.txt", 0, 4);
            game.Do(BaseAdminInterface.ActiveDebug ? "wait 1" : "gui Debug mode");
            game.Do(TacticMapAdminInterface.IsDebugActive ? "wait 1" : "gui Show entities debug UI");
            return Play(game, "losses.txt", 6, commands - 6);
        }

        private static EObjectiveStatus Main(Game game) => game.Flow.Objectives.MainStatus;
        private static EObjectiveStatus Secondary(Game game) => game.Flow.Objectives.SecondaryStatus;

        /// <summary>The unit the objective's text names ("... with the Ranger"), picked with the battle's seed.</summary>
        private static string Named(Game game) => game.Driver.Report().Contains("he Ranger ") ? "Ranger" : "Gunner";

        [Fact]
        public void ObjectiveOfTheOptionDecidesTheMissionAndShowsItsProgress()
        {
            using var game = Play(new Game("--objective", "killXEnemies"), "example.txt", 0, 3);
            Assert.Contains("Objective: Kill 2 enemies (OnGoing)\n  2 of 2 left", game.Driver.Report().Replace("\r", ""));

            // Turn 2: the Ranger kills the Grunt of (5,2), then the Gunner the other.
            Play(game, "example.txt", 3, 22);
            Assert.Contains("  1 of 2 left", game.Driver.Report());
            Assert.Equal(EObjectiveStatus.OnGoing, Main(game));

            Play(game, "example.txt", 25);
            Assert.Equal(EObjectiveStatus.Completed, Main(game));
            Assert.Equal("End", game.State);
            Assert.Empty(game.Faults);

            var error = Assert.Throws<ArgumentException>(() => new Game("--objective", "killSomeone"));
            Assert.Contains("winInXTurns", error.Message);
        }

        [Fact]
        public void KillsInOneTurnCountOnlyTheTurnsOwn()
        {
            // The example kills both Grunts on turn 2.
            using (var game = Play(new Game("--objective", "killXEnemiesIn1Turn"), "example.txt"))
            {
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
            }

            // One kill on turn 1, none yet on turn 2: the count starts again.
            using (var game = new Game("--objective", "killXEnemiesIn1Turn").Deploy())
            {
                game.Do("click 1 3", "click 3 2", "action attack", "click 5 2", "endturn");
                Assert.Contains("  2 of 2 left this turn", game.Driver.Report());
                Assert.Equal(EObjectiveStatus.OnGoing, Main(game));
            }
        }

        [Fact]
        public void KillsOfTheNamedUnitAreCountedAgainstTheEnemiesLeft()
        {
            // Each unit kills a Grunt: the named one has its kill.
            using (var game = Play(new Game("--objective", "killXEnemiesWithY"), "example.txt"))
            {
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
            }

            // Both Grunts are targets; once the first dies by the other unit, too few targets are left for the named
            // one's two kills, or the named one killed it and the other's kill of the second leaves it one short.
            using (var game = Play(new Game("--objective", "killXTargetsWithY"), "example.txt", 0, 3))
            {
                Assert.Equal(2, game.Driver.Report().Split('\n').Count(l => l.Contains("Grunt") && l.Contains("statuses: Target")));
                Assert.Contains($"  {Named(game)}: 2 of 2 left", game.Driver.Report());
                Play(game, "example.txt", 3);
                Assert.Equal(EObjectiveStatus.Failed, Main(game));
                Assert.Equal("End", game.State);
            }
        }

        [Fact]
        public void TargetsAreKilledInTimeAndTheMarkedOneLast()
        {
            // The target of (5,2) dies on turn 2, before the other Grunt: the mission is won at once, and the Grunt to kill
            // last has not died before the others.
            using (var game = Play(new Game("--objective", "killTargetsInXTurn", "--secondary", "killTargetLast"), "example.txt", 0, 3))
            {
                Assert.Contains("  1 of 1 target(s) left, 2 turn(s) left", game.Driver.Report());
                Play(game, "example.txt", 3, 22);
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
                Assert.Contains(game.Enemies, e => e.Alive);
                Assert.Equal(EObjectiveStatus.Completed, Secondary(game));
            }

            // Turn 3 starts with the target alive.
            using (var game = Play(new Game("--objective", "killTargetsInXTurn"), "turns.txt"))
            {
                Assert.Equal(EObjectiveStatus.Failed, Main(game));
            }

            // The Grunt to kill last dies first.
            using (var game = Losses(9, "--guide", "--secondary", "killTargetLast"))
            {
                Assert.Equal(EObjectiveStatus.OnGoing, Main(game));
                Assert.Equal(EObjectiveStatus.Failed, Secondary(game));
            }
        }

        [Fact]
        public void TurnLimitsEndOnTheTurnAfterTheLast()
        {
            using (var game = Play(new Game("--objective", "killAllEnemiesInXTurn", "--secondary", "winInXTurns"), "example.txt"))
            {
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
                Assert.Equal(EObjectiveStatus.Completed, Secondary(game));
            }

            using (var game = Play(new Game("--objective", "killAllEnemiesInXTurn"), "turns.txt", 0, 9))
            {
                Assert.Contains("Kill all the enemies within 1 turn(s) (OnGoing)\n  1 of 2 turn(s) left", game.Driver.Report().Replace("\r", ""));
                Play(game, "turns.txt", 9);
                Assert.Equal(EObjectiveStatus.Failed, Main(game));
            }

            using (var game = Play(new Game("--objective", "surviveWholeTeamXTurn", "--secondary", "winInXTurns"), "turns.txt"))
            {
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
                Assert.Equal(EObjectiveStatus.Failed, Secondary(game));
            }
        }

        [Fact]
        public void SurvivalFailsOnTheLossesItCannotTake()
        {
            using (var game = Play(new Game("--objective", "surviveOneSurvivorXTurn", "--secondary", "surviveWholeTeam"), "turns.txt", 0, 9))
            {
                Assert.Contains("  1 turn(s) left", game.Driver.Report());
                Play(game, "turns.txt", 9);
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
                Assert.Equal(EObjectiveStatus.Completed, Secondary(game));
            }

            // The Ranger dies: the whole squad's objectives fail, one survivor is left.
            using (var game = Losses(11, "--guide", "--objective", "surviveOneSurvivorXTurn", "--secondary", "surviveWholeTeam"))
            {
                Assert.Equal(EObjectiveStatus.OnGoing, Main(game));
                Assert.Equal(EObjectiveStatus.Failed, Secondary(game));
            }

            using (var game = Losses(11, "--guide", "--objective", "surviveWholeTeamXTurn"))
            {
                Assert.Equal(EObjectiveStatus.Failed, Main(game));
            }
        }

        [Fact]
        public void WholeSquadReachesTheExitWithNoLoss()
        {
            // The Ranger is on the exit, the Gunner not yet.
            using (var game = Play(new Game("--objective", "reachExitZoneNoUnitLoss"), "turns.txt", 0, 13))
            {
                Assert.Equal(EObjectiveStatus.OnGoing, Main(game));
                game.Do("click 7 3");
                Assert.Equal(EObjectiveStatus.Completed, Main(game));
            }

            using (var game = Losses(11, "--guide", "--objective", "reachExitZoneNoUnitLoss"))
            {
                Assert.Equal(EObjectiveStatus.Failed, Main(game));
            }
        }

        [Fact]
        public void DamageTakenStaysWithinTheMaximum()
        {
            // The example: the Grunts hit each unit once (3 damage each).
            using (var game = Play(new Game("--secondary", "takeXDamageOrLess"), "example.txt", 0, 22))
            {
                Assert.Contains("  6 of 6 taken", game.Driver.Report());
                Assert.Equal(EObjectiveStatus.OnGoing, Secondary(game));
                Play(game, "example.txt", 22);
                Assert.Equal(EObjectiveStatus.Completed, Secondary(game));
            }

            // turns.txt: the Ranger takes 9, the Gunner 3.
            using (var game = Play(new Game("--secondary", "takeXDamageOrLess"), "turns.txt"))
            {
                Assert.Equal(EObjectiveStatus.Failed, Secondary(game));
            }

            using (var game = Play(new Game("--objective", "surviveWholeTeamXTurn", "--secondary", "takeXDamageOrLessWithY"), "turns.txt", 0, 3))
            {
                var named = Named(game);
                Play(game, "turns.txt", 3);
                Assert.Equal(named == "Ranger" ? EObjectiveStatus.Failed : EObjectiveStatus.Completed, Secondary(game));
            }
        }
    }
}
