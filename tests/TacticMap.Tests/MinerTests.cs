using System.Linq;
using Rentetor.ValleLia.TacticMap.Flow;
using TacticMap.Host;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The miners mission (--miners): miners on (4,6) and (2,4), a mummy on (6,5), and the objective of keeping both
    /// miners alive for 2 turns, played with the host's commands.
    /// </summary>
    public class MinerTests
    {
        [Fact]
        public void MinersSurviveTheirTurnsAndWin()
        {
            using var game = new Game("--miners");
            game.Deploy();
            Assert.Contains("Speech over Gunner: \"Watch out, a miner is within that mummy's reach!\"", game.Log);
            Assert.Contains("Miner 1 at (4,6) HP 5/5", game.Driver.Report());
            Assert.Equal('W', game.Driver.Map().Split('\n')[1][2 * 4 + 2]);

            game.Do("endturn", "endturn");
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);
            game.Do("click 1 3", "click 0 3");

            Assert.Equal("End", game.State);
            Assert.Equal(EMissionStatus.Victory, game.Mission.Evaluator.GetMissionStatus());
            Assert.True(game.Mission.Miners.GetValue.All(m => m.Alive));
            Assert.Empty(game.Faults);
        }

        /// <summary>The Ranger's shot hurts the miner on (2,4); the Gunner's kills it: too few miners are left.</summary>
        [Fact]
        public void TooFewMinersLeftFailsTheMission()
        {
            using var game = new Game("--miners");
            game.Deploy().Do("click 1 1", "click 2 1", "action attack", "click 2 4");
            var miner = game.Mission.Miners.GetValue.Single(m => m.CurrentNode.Coordinates.y == 4);
            Assert.Equal(MissionBuilder.MinerHealth - 4, miner.HP);
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);

            game.Do("click 1 3", "click 2 3", "action attack", "click 2 4");

            Assert.False(miner.Alive);
            Assert.Equal(EObjectiveStatus.Failed, game.Flow.Objectives.MainStatus);
            Assert.Equal("End", game.State);
            Assert.Equal(EMissionStatus.Defeat, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        /// <summary>A rewind puts the hurt miner back as the turn started, its item's HP out of its maximum.</summary>
        [Fact]
        public void RewindPutsTheHurtMinerBack()
        {
            using var game = new Game("--miners");
            game.Deploy().Do("click 1 1", "click 2 1", "action attack", "click 2 4", "rewind");

            Assert.Contains("Miner 2 at (2,4) HP 5/5", game.Driver.Report());
            Assert.Contains("MaxHealth: \"5\"", game.Driver.Ui());
            Assert.Empty(game.Faults);
        }

        /// <summary>
        /// The mummy's hit frees its list of targets twice (its using block and its own Free); the pools outlive a
        /// scene, so the next mission's attacks must still find their targets: the Grunt on (5,2) dies of two shots.
        /// </summary>
        [Fact]
        public void AfterTheMummysHitTheNextAttacksStillFindTheirTargets()
        {
            using (var miners = new Game("--miners"))
            {
                miners.Deploy().Do("click 1 3", "click 4 3", "endturn", "endturn");
            }

            using var game = new Game();
            var grunt = game.Deploy().EnemyAt(5, 2);
            game.Do("click 1 1", "click 1 2", "action attack", "click 5 2", "click 1 3", "click 3 2", "action attack", "click 5 2");
            Assert.False(grunt.Alive);
            Assert.Null(grunt.CurrentNode);
            Assert.Empty(game.Faults);
        }
    }
}
