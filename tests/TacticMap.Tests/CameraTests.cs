/*
 * Plays a default mission through the host's text commands and checks the camera rig. Zoom steps
 * change the pixels per unit and the orthographic size, and zooming past either end of the step
 * list stays at the last step. The start of each turn, and selecting a unit that is off screen,
 * move the rig onto that unit. RigCell and OnScreen read the rig's grid cell and whether a point
 * lies inside the viewport. Each test builds and disposes its own Game.
 */
using System.Linq;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The camera as the player moves it, through the host's zoom, pan and camera commands.
    /// </summary>
    public class CameraTests
    {
        /// <summary>
        /// Maps the rig's world position to a grid cell and drops z, so the result can be compared
        /// with Game.Cell of a unit.
        /// </summary>
        private static Vector2Int RigCell(Game game) =>
            (Vector2Int)game.Mission.Grid.WorldToCell(game.Mission.TilemapGraph.Camera.transform.position);

        private static bool OnScreen(Game game, Vector3 position)
        {
            var viewport = game.Mission.Camera.WorldToViewportPoint(position);
            // The bounds are strict: a point exactly on a viewport edge, at 0 or 1, counts as off
            // screen.
            return viewport.x > 0f && viewport.x < 1f && viewport.y > 0f && viewport.y < 1f;
        }

        [Fact]
        public void ZoomInThenOutChangesThenRestoresThePixelsPerUnit()
        {
            using var game = new Game();
            game.Deploy();
            var rig = game.Mission.TilemapGraph.Camera;
            var size = game.Mission.Camera.orthographicSize;
            Assert.Equal(68, rig.CurrentPPU);

            game.Do("zoom in");

            Assert.Equal(85, rig.CurrentPPU);
            Assert.True(game.Mission.Camera.orthographicSize < size);
            // The last log line reports the new step, so its ending shows which value the zoom
            // reached.
            Assert.EndsWith("85 pixels per unit", game.Log.TrimEnd());

            game.Do("zoom out");

            Assert.Equal(68, rig.CurrentPPU);
            Assert.Equal(size, game.Mission.Camera.orthographicSize);
            Assert.Empty(game.Faults);
        }

        [Theory]
        [InlineData("in", 102)]
        [InlineData("out", 34)]
        public void ZoomPastTheLastStepStaysThere(string way, int last)
        {
            using var game = new Game();
            game.Deploy();

            // Pressing once per step reaches the end of the list from any starting step, so the
            // extra presses must leave the value at 102 or 34.
            game.Do(Enumerable.Repeat("zoom " + way, MissionBuilder.CameraPpus.Length).ToArray());

            Assert.Equal(last, game.Mission.TilemapGraph.Camera.CurrentPPU);
        }

        [Fact]
        public void EachTurnStartsWithTheCameraOnTheFirstUnitAndSelectingAUnitOffScreenMovesTheRigToIt()
        {
            using var game = new Game();
            game.Deploy().Do("wait");
            Assert.Equal(Game.Cell(game.Player("Ranger")), RigCell(game));

            var gunner = game.Player("Gunner");
            // A pan of four cells along x takes the Gunner out of view, so the next selection has
            // to move the rig to it.
            game.Do("pan 4 0");
            Assert.False(OnScreen(game, gunner.transform.position));

            game.Do("click 1 3", "wait");

            Assert.Same(gunner, game.Mission.SelectedCharacter.Object);
            Assert.Equal(Game.Cell(gunner), RigCell(game));
            Assert.True(OnScreen(game, gunner.transform.position));

            // The rig is panned away before the turn ends, so finding it back on the Ranger shows
            // that the start of turn two moved it there.
            game.Do("pan 4 0", "endturn", "wait");

            Assert.Equal(2, game.Flow.Turns);
            Assert.Equal(Game.Cell(game.Player("Ranger")), RigCell(game));
            Assert.Empty(game.Faults);
        }
    }
}
