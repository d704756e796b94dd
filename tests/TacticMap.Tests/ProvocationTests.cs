using System.Linq;
using TacticMap.Host;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The provocation (--provoke): the Grunt the Gunner's shotgun hurts targets the Gunner alone for that turn and the
    /// next. Left alone, the Grunt at (5,2) shoots the Ranger next to it once the Gunner has walked away.
    /// </summary>
    public class ProvocationTests
    {
        /// <summary>The Ranger next to the Grunt at (5,2); the Gunner hurts that Grunt, and the enemies' turn passes.</summary>
        private static Game ProvokedGrunt()
        {
            var game = new Game("--provoke");
            game.Deploy().Do("click 1 1", "click 4 1", "action deselect", "click 1 3", "click 3 2", "action attack", "click 5 2");
            Assert.Equal(MissionBuilder.ProvokedGruntHealth - 6, game.EnemyAt(5, 2).HP);
            return game.Do("endturn");
        }

        /// <summary>On turn 2 the Gunner walks back to (1,3), and the enemies act: the provoked Grunt goes for it.</summary>
        private static void GunnerWalksAwayAndIsShot(Game game)
        {
            var gunner = game.Player("Gunner");
            var hp = gunner.HP;

            game.Do("action deselect", "click 3 2", "click 1 3", "endturn");

            // It steps out to (5,3) to shoot past the Ranger; the other Grunt shoots the Ranger. As turn 3 starts the
            // provocation is over, and its statuses are gone.
            var grunt = game.EnemyAt(5, 3);
            Assert.Equal(MissionBuilder.ProvokedGruntHealth - 6, grunt.HP);
            Assert.Equal(hp - 3, gunner.HP);
            Assert.Empty(grunt.Statuses.AllStatuses);
            Assert.Empty(gunner.Statuses.AllStatuses);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void AProvokedGruntGoesForTheGunnerOnTheNextTurnPastTheRanger()
        {
            using var game = ProvokedGrunt();
            var grunt = game.EnemyAt(5, 2);
            Assert.Contains("Provoked", grunt.Statuses.AllStatuses.Select(s => s.DisplayName));
            Assert.Contains("Provoker", game.Player("Gunner").Statuses.AllStatuses.Select(s => s.DisplayName));

            GunnerWalksAwayAndIsShot(game);
        }

        [Fact]
        public void ARewindPutsTheProvocationBackWithTheUnitsItMadeAnew()
        {
            using var game = ProvokedGrunt();
            game.Do("rewind");

            GunnerWalksAwayAndIsShot(game);
        }
    }
}
