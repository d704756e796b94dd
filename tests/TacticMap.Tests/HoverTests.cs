/*
 * Points the host's pointer at an enemy Grunt after deployment and then at another cell. It checks
 * that the Grunt's controller turns ShowGUI on only while pointed at, even though the Grunt is
 * never selected, and that nothing is logged as a fault.
 */
using Rentetor.ValleLia.TacticMap;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// A unit's hover overlay, played through the host.
    /// </summary>
    public class HoverTests
    {
        [Fact]
        public void PointingAtAUnitShowsItsHoverOverlayUntilThePointerLeavesIt()
        {
            using var game = new Game();
            game.Deploy();
            var grunt = game.EnemyAt(5, 2);
            var controller = grunt.GetComponent<CharacterInstanceController>();
            Assert.NotSame(grunt, game.Mission.SelectedCharacter.Object);
            Assert.False(controller.ShowGUI);

            game.Do("point 5 2");
            Assert.True(controller.ShowGUI);

            game.Do("point 3 6");
            Assert.False(controller.ShowGUI);
            Assert.Empty(game.Faults);
        }
    }
}
