using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The escort mission (--escort): Rumi walks by itself towards the exit squares as each player turn ends; bringing
    /// it there wins, its death loses.
    /// </summary>
    public class EscortTests
    {
        private static CharacterInstance Rumi(Game game) => game.Player("Rumi");

        /// <summary>The mission is over with its main objective and outcome, and nothing went wrong.</summary>
        private static void Ended(Game game, EObjectiveStatus main, EMissionStatus outcome)
        {
            Assert.Equal("End", game.State);
            Assert.Equal(main, game.Flow.Objectives.MainStatus);
            Assert.Equal(outcome, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void EscortWalksTowardsTheExitAsEachTurnEndsAndWinsOnceOnIt()
        {
            using var game = new Game("--escort");
            game.Deploy();
            Assert.Equal(MissionBuilder.EscortCell, Game.Cell(Rumi(game)));

            game.Do("endturn");
            Assert.Equal(new Vector2Int(5, 3), Game.Cell(Rumi(game)));
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.MainStatus);

            game.Do("endturn");

            Assert.Equal(new Vector2Int(7, 3), Game.Cell(Rumi(game)));
            Ended(game, EObjectiveStatus.Completed, EMissionStatus.Victory);
        }

        [Fact]
        public void EscortsDeathFailsTheMissionWhileTheSquadLives()
        {
            using var game = new Game("--escort");
            game.Deploy();
            var rumi = Rumi(game);
            rumi.TakeDamage(rumi.HP - 1);

            // The Grunt at (5,2) shoots Rumi as it stands on (5,3).
            game.Do("endturn");

            Assert.False(rumi.Alive);
            Assert.True(game.Player("Ranger").Alive && game.Player("Gunner").Alive);
            Ended(game, EObjectiveStatus.Failed, EMissionStatus.Defeat);
        }

        [Fact]
        public void ARewindPutsTheEscortBackAsTheTurnsStartHadItAndItWalksOnFromThere()
        {
            using var game = new Game("--escort");
            game.Deploy().Do("endturn");
            var hp = Rumi(game).HP;
            Rumi(game).TakeDamage(2);

            game.Do("rewind");

            // The rewind makes Rumi anew, as an assist of the party.
            var rumi = Rumi(game);
            Assert.Equal(new Vector2Int(5, 3), Game.Cell(rumi));
            Assert.Equal(hp, rumi.HP);
            Assert.True(game.Mission.PlayerParty.IsAssist(rumi));
            game.Do("endturn");
            Assert.Equal(new Vector2Int(7, 3), Game.Cell(rumi));
            Assert.Equal(EMissionStatus.Victory, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }
    }
}
