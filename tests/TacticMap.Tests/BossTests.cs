using System.Linq;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Flow.Bosses;
using TacticMap.Host;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The boss mission (--boss): Aeshi Nero on (5,4)-(6,5), the cannon on (5,1) firing up its column, and the boss's
    /// turn, played with the host's commands.
    /// </summary>
    public class BossTests
    {
        [Fact]
        public void BossIsHitActsOnItsTurnAndKillingItWins()
        {
            using var game = new Game("--boss");
            game.Deploy().Do("click 1 1", "click 2 4", "action attack", "click 5 4", "click 1 3", "click 3 2");
            var boss = game.Driver.Boss;
            Assert.Equal(MissionBuilder.BossHealth - 4, boss.HealthPoints);
            Assert.Contains("HP: \"20\"", game.Driver.Ui());
            Assert.Contains("HealthText: \"20/24\"", game.Driver.Ui());

            // On its turn the boss fires its missiles (all its weight on them) at the Ranger, in line with it.
            Restore(game, new AeshiNeroData { biteWeight = 0f, missilesWeight = 1f });
            game.Do("endturn");
            Assert.Equal(AeshiNeroBossTable.Missiles, Table(game).Save(game.Flow.TacticMap, boss).aeshiNero.chosenWeapon);
            Assert.Equal(10 - 2, game.Player("Ranger").HP);

            // The cannon, fired by the Gunner next to it, hits the boss up its column; two shots and the Gunner's
            // blast finish it.
            game.Do("click 3 2", "click 4 1", "click 5 1");
            Assert.Equal(MissionBuilder.BossHealth - 4 - 10, boss.HealthPoints);
            game.Do("click 2 4", "action attack", "click 5 4", "endturn");
            game.Do("click 2 4", "action attack", "click 5 4", "click 4 1", "click 5 2", "action attack", "click 5 4");

            Assert.False(boss.Alive);
            Assert.Equal("End", game.State);
            Assert.Equal(EMissionStatus.Victory, game.Mission.Evaluator.GetMissionStatus());
            Assert.Empty(game.Faults);
        }

        /// <summary>
        /// With all the weight on one weapon the boss uses it: the bite (5) or the missiles (2) on the Gunner in their
        /// reach at (3,4), or the laser, which only charges.
        /// </summary>
        [Theory]
        [InlineData(1f, 0f, AeshiNeroBossTable.Bite, 12 - 5)]
        [InlineData(0f, 1f, AeshiNeroBossTable.Missiles, 12 - 2)]
        [InlineData(0f, 0f, AeshiNeroBossTable.DeathRay, 12)]
        public void BossPicksItsWeaponByItsWeights(float bite, float missiles, int weapon, int gunnerHealth)
        {
            using var game = new Game("--boss");
            game.Deploy().Do("click 1 3", "click 3 4");
            Restore(game, new AeshiNeroData { biteWeight = bite, missilesWeight = missiles });

            game.Do("endturn");

            var data = Table(game).Save(game.Flow.TacticMap, game.Driver.Boss).aeshiNero;
            Assert.Equal(weapon, data.chosenWeapon);
            Assert.Equal(weapon == AeshiNeroBossTable.DeathRay, data.chargingLaser);
            Assert.Equal(gunnerHealth, game.Player("Gunner").HP);
            Assert.Equal(10, game.Player("Ranger").HP);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void LaserFiresOnlyAfterATurnOfChargingAndTheChargeIsSavedData()
        {
            using var game = new Game("--boss");
            game.Deploy().Do("click 1 3", "click 3 4");
            Restore(game, new AeshiNeroData { biteWeight = 0f, missilesWeight = 0f });

            // The turn the laser is picked, it charges towards the Gunner and its path is announced: nobody is hurt.
            game.Do("endturn");
            Assert.Equal(12, game.Player("Gunner").HP);
            Assert.Contains('!', game.Driver.Map());

            // The next turn the ray fires along the boss's facing, though the weights would now pick the bite.
            var charged = Table(game).Save(game.Flow.TacticMap, game.Driver.Boss);
            Restore(game, new AeshiNeroData { biteWeight = 1f, chargingLaser = true });
            game.Do("endturn");
            Assert.Equal(12 - 6, game.Player("Gunner").HP);
            Assert.DoesNotContain('!', game.Driver.Map());
            var fired = Table(game).Save(game.Flow.TacticMap, game.Driver.Boss).aeshiNero;
            Assert.Equal(AeshiNeroBossTable.DeathRay, fired.chosenWeapon);
            Assert.False(fired.chargingLaser);
            Assert.True(charged.aeshiNero.chargingLaser);

            // A charge restored from saved data fires the same way.
            Restore(game, charged.aeshiNero);
            game.Do("endturn");
            Assert.Equal(12 - 6 - 6, game.Player("Gunner").HP);
            Assert.Empty(game.Faults);
        }

        private static AiController Ai(Game game) => (AiController)game.Mission.States["EnemyTurn"];

        private static AbstractBossTable Table(Game game) => Ai(game).Get<AbstractBossTable>("_bossTable");

        /// <summary>Gives the boss's table the saved data, as loading a save (or a rewind) does.</summary>
        private static void Restore(Game game, AeshiNeroData aeshiNero)
        {
            var data = Table(game).Save(game.Flow.TacticMap, game.Driver.Boss);
            data.aeshiNero = aeshiNero;
            CoroutineHelper.Start(Table(game).Restore(Ai(game), game.Flow.TacticMap, game.Driver.Boss, data));
            game.Driver.Settle();
        }
    }
}
