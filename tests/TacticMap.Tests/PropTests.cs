/*
 * Drives the props mission through the host's text commands, then checks the results on the units,
 * on the map's prop modules and on the printed map and report. PropsMission gives each test a
 * freshly deployed game, and AfterTurnOne replays a fixed first turn for the tests that start
 * later. Cells are read in two ways. NodeAt turns a cell into the map's node, so a test can ask
 * whether a prop module of a given type is still there. MapMark reads the character the host's
 * printed map shows for that cell. Every test ends by checking that the game logged no faults.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Props;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The props mission (--props): props that act on units, cover, a status, adrenaline and a heal, played with the
    /// host's commands; then the rules they rest on.
    /// </summary>
    public class PropTests
    {
        /// <summary>
        /// These are the stats the tests assume: the Ranger's full health and the hits of the
        /// Ranger's rifle and the Gunner's shotgun. Previews and health values are checked against
        /// them.
        /// </summary>
        private const int RangerHealth = 10;
        private const int RifleDamage = 4;
        private const int ShotgunDamage = 6;

        /// <summary>
        /// Each call builds a new game from the --props option and deploys it, so the squad is
        /// ready for clicks on player turn 1.
        /// </summary>
        private static Game PropsMission() => new Game("--props").Deploy();

        /// <summary>
        /// Prop modules are looked up by node, not by cell, so the cell is turned into the map's
        /// node first.
        /// </summary>
        private static Node NodeAt(Game game, Vector2Int cell) => game.Flow.TacticMap.GetNodeAt2DCoordinates(cell);

        /// <summary>The mark the host's map shows on the cell.</summary>
        private static char MapMark(Game game, Vector2Int cell)
        {
            // The printed map starts each row with its y and a space. The row for a cell is the
            // first line with that label, trimmed of a trailing carriage return.
            var row = game.Driver.Map().Split('\n').Select(l => l.TrimEnd('\r')).First(l => l.StartsWith($"{cell.y} "));
            // Each cell takes two characters after the two-character label, so x sits at index 2 +
            // 2x. For example, cell (1,2) is index 4 of the row that starts with "2 ".
            return row[2 + 2 * cell.x];
        }

        /// <summary>
        /// Turn 1 of host/props.txt: the Ranger walks onto the mine and shoots the covered Grunt at (5,2), the Gunner
        /// shoots it too (which stuns it and brings the crate down); the enemies' turn follows.
        /// </summary>
        private static Game AfterTurnOne()
        {
            var game = PropsMission();
            // The Ranger is selected at (1,1), steps onto (1,2), where the mine lies, and shoots
            // the Grunt at (5,2).
            game.Do("click 1 1", "click 1 2", "action attack", "click 5 2");
            // The deselect frees the selection for the Gunner at (1,3), which moves to (3,2) and
            // fires before the turn is ended.
            game.Do("action deselect", "click 1 3", "click 3 2", "action attack", "click 5 2", "endturn");
            return game;
        }

        #region Jobs

        [Fact]
        public void MineGoesOffUnderTheUnitThatStepsOnIt()
        {
            using var game = PropsMission();
            var ranger = game.Player("Ranger");
            Assert.Equal('M', MapMark(game, MissionBuilder.MineCell));

            // Selecting the Ranger at (1,1) and clicking (1,2) walks it one cell, and it ends its
            // move on the mine.
            game.Do("click 1 1", "click 1 2");

            Assert.Equal(MissionBuilder.MineCell, Game.Cell(ranger));
            Assert.Equal(RangerHealth - MissionBuilder.MineDamage, ranger.HP);
            // The mine goes off once, so its module is no longer on the node.
            Assert.False(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, MissionBuilder.MineCell), out LandMine _));
            game.Do("action deselect");
            // Once the Ranger is deselected, the cell shows P instead of the mine's M.
            Assert.Equal('P', MapMark(game, MissionBuilder.MineCell));
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void FlameBurnsTheUnitInItAtEachTurnStartOfItsPartyThenDiesOut()
        {
            using var game = PropsMission();
            var grunt = game.EnemyAt(5, 2);
            var cell = new Vector2Int(5, 2);
            // The Ranger shoots from (2,2) and sets a Flame on the Grunt's cell. hp is read after
            // the shot, so later drops come from the flame alone.
            game.Do("click 1 1", "click 2 2", "action attack", "click 5 2");
            Assert.True(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, cell), out Flame _));
            var hp = grunt.HP;

            // The Grunt shoots from where it stands, so it stays in the fire; the fire burns it through the crate's cover.
            game.Do("endturn");
            Assert.Equal(cell, Game.Cell(grunt));
            // The enemies' turn start burns the Grunt once.
            Assert.Equal(hp - MissionBuilder.FlameDamage, grunt.HP);
            game.Do("endturn");
            // The next enemies' turn start burns it again, for two burns in all.
            Assert.Equal(hp - 2 * MissionBuilder.FlameDamage, grunt.HP);

            // Four party turns have passed: the flame is out.
            Assert.False(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, cell), out Flame _));
            // Two endturns lead through turn 2 to player turn 3.
            Assert.Equal(3, game.Flow.Turns);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void CoverLowersTheHitThePreviewShowsAndTheCrateTakesWhatItStops()
        {
            using var game = PropsMission();
            var grunt = game.EnemyAt(5, 2);
            // The crate at CrateCell gives the Grunt its cover. Its module is kept so its health
            // can be read after the shot.
            Assert.True(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, MissionBuilder.CrateCell), out Destructible crate));
            // point hovers over the Grunt without attacking, which fills the attack preview.
            game.Do("click 1 1", "click 2 2", "action attack", "point 5 2");

            Assert.True(game.Mission.AttackPreview.TryGetDamage(new SEntity(grunt), out var preview));
            // With the rifle's 4, the previewed hit is 4 - CoverReduction, and the reduction
            // itself is reported separately.
            Assert.Equal(RifleDamage - MissionBuilder.CoverReduction, preview.damage);
            Assert.Equal(MissionBuilder.CoverReduction, preview.damageReductionCover);
            Assert.Contains($"Preview: {grunt.UniqueId} takes {RifleDamage - MissionBuilder.CoverReduction} (cover -{MissionBuilder.CoverReduction})", game.Driver.Report());

            game.Do("click 5 2");

            Assert.Equal(MissionBuilder.GruntHealth - (RifleDamage - MissionBuilder.CoverReduction), grunt.HP);
            // Whatever the cover took off the hit lands on the crate, whose health drops by
            // exactly CoverReduction.
            Assert.Equal(MissionBuilder.CrateHealth - MissionBuilder.CoverReduction, crate.CurrentHP);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void StunKeepsTheUnitFromActingUntilTheNextPlayerTurn()
        {
            using var game = PropsMission();
            var grunt = game.EnemyAt(5, 2);
            // The Gunner's shotgun from (3,2) stuns the Grunt: it gets a single status lasting one
            // turn, and its attack points go to 0.
            game.Do("click 1 3", "click 3 2", "action attack", "click 5 2");

            var stun = Assert.Single(Game.Statuses(grunt));
            Assert.Equal("Stun", stun.Key.DisplayName);
            Assert.Equal(1, stun.Value);
            Assert.Equal(0, grunt.AttackPoints);
            Assert.Contains($"{grunt.UniqueId}", game.Driver.Report().Split('\n').Single(l => l.Contains("Stun (1 turn left)")));

            // Only log text written after this mark is searched, so attacks from earlier turns are
            // not counted.
            var logged = game.Log.Length;
            game.Do("endturn");
            Assert.DoesNotContain($"{grunt.UniqueId} attacks", game.Log.Substring(logged));
            Assert.Equal(new Vector2Int(5, 2), Game.Cell(grunt));
            Assert.Empty(Game.Statuses(grunt));
            // By the next player turn the stun has run out and the attack point is back, and the
            // Grunt has not moved.
            Assert.Equal(1, grunt.AttackPoints);

            // Free again, it shoots the Gunner in line with it on the enemies' next turn.
            logged = game.Log.Length;
            game.Do("endturn");
            Assert.Contains($"{grunt.UniqueId} attacks", game.Log.Substring(logged));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void AdrenalineIsGainedByAHitThenSpentByTheRally()
        {
            using var game = PropsMission();
            var ranger = game.Player("Ranger");
            // With no adrenaline yet, the special action is refused and the state never becomes
            // SpecialAction.
            game.Do("click 1 1", "action special");
            Assert.NotEqual("SpecialAction", game.State);
            Assert.Equal(0, ranger.Adrenaline);

            game.Do("click 1 2", "action attack", "click 5 2");
            // One hit on the Grunt earns AdrenalinePerHit.
            Assert.Equal(MissionBuilder.AdrenalinePerHit, ranger.Adrenaline);
            // The Ranger's line in the report is found by its unique id, and the amount appears
            // after ADR.
            Assert.Contains($"ADR {MissionBuilder.AdrenalinePerHit}", game.Driver.Report().Split('\n').First(l => l.TrimStart().StartsWith(ranger.UniqueId)));

            // The Gunner moves to (3,2), where the Ranger's special is aimed on turn 2.
            game.Do("action deselect", "click 1 3", "click 3 2", "endturn");
            game.Do("action deselect", "click 1 2", "action special");
            Assert.Equal("SpecialAction", game.State);
            game.Do("click 3 2");

            // The rally spends RallyCost adrenaline and uses up the attack point.
            Assert.Equal(MissionBuilder.AdrenalinePerHit - MissionBuilder.RallyCost, ranger.Adrenaline);
            Assert.Equal(0, ranger.AttackPoints);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void RegenerationHealStopsAtTheMaximum()
        {
            using var game = AfterTurnOne();
            var ranger = game.Player("Ranger");
            var hp = ranger.HP;
            // The Ranger must have lost at least 1 HP but less than what RallyCost *
            // HealPerAdrenaline restores. An uncapped heal would therefore go over RangerHealth,
            // and the test proves it is capped.
            Assert.InRange(RangerHealth - hp, 1, MissionBuilder.RallyCost * MissionBuilder.HealPerAdrenaline - 1);

            game.Do("action deselect", "click 1 2", "action special", "click 3 2");

            Assert.Equal(RangerHealth, ranger.HP);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void QuicksandCostsItsWeightToEnter()
        {
            using var game = PropsMission();
            var gunner = game.Player("Gunner");
            Assert.Equal('Q', MapMark(game, MissionBuilder.QuicksandCell));
            // point shows the Gunner's path from (1,3) to the quicksand without moving it.
            game.Do("click 1 3", "point 3 3");
            Assert.True(game.Mission.PathReference.TryGetPath(gunner, out var path));
            // The path has three nodes, start included, which makes two steps.
            Assert.Equal(3, path.path.Nodes.Count);

            game.Do("click 3 3");

            Assert.Equal(MissionBuilder.QuicksandCell, Game.Cell(gunner));
            // From 3 movement points, the two steps cost 1 + QuicksandWeight in all.
            Assert.Equal(3 - (1 + MissionBuilder.QuicksandWeight), gunner.MovementPoints);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void TrampolineJumpsTheUnitOntoThePickedCellAndRefusesACellOutOfItsTargets()
        {
            using var game = PropsMission();
            var ranger = game.Player("Ranger");
            Assert.Equal('T', MapMark(game, MissionBuilder.TrampolineCell));
            // This selects the Ranger, moves it to (0,1), then clicks the trampoline at (0,2),
            // which enters Interact instead of walking there.
            game.Do("click 1 1", "click 0 1", "click 0 2");
            Assert.Equal("Interact", game.State);

            // The Grunt's cell is no free cell: no landing there, the trampoline stays picked.
            game.Do("click 5 2");
            Assert.Equal("Interact", game.State);

            // The two clicks on (0,5) land the Ranger there.
            game.Do("click 0 5", "click 0 5");

            Assert.Equal(new Vector2Int(0, 5), Game.Cell(ranger));
            Assert.Equal("Idle", game.State);
            // The jump used up the trampoline, so both its module and its T mark are gone.
            Assert.False(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, MissionBuilder.TrampolineCell), out Trampoline _));
            Assert.NotEqual('T', MapMark(game, MissionBuilder.TrampolineCell));
            Assert.Empty(game.Faults);
        }

        #endregion

        #region Rules

        [Fact]
        public void UndoingTheJumpPutsTheUnitBackAndTheTrampolineItBrokeWithItsUseToJumpAgain()
        {
            using var game = PropsMission();
            var ranger = game.Player("Ranger");
            game.Do("click 1 1", "click 0 1", "click 0 2", "click 0 5", "click 0 5");
            Assert.NotEqual('T', MapMark(game, MissionBuilder.TrampolineCell));

            // The undo takes back the jump and restores the trampoline the jump used up.
            game.Do("action undo");

            Assert.Equal(new Vector2Int(0, 1), Game.Cell(ranger));
            Assert.Equal('T', MapMark(game, MissionBuilder.TrampolineCell));
            // The restored trampoline works again: this second jump lands the Ranger on (1,5).
            game.Do("action deselect", "click 0 1", "click 0 2", "click 1 5", "click 1 5");
            Assert.Equal(new Vector2Int(1, 5), Game.Cell(ranger));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ARewindPutsBackTheTrampolineAndTheFlameMadeInPlayAndABurntOutFlameLeavesTheTrampolineStanding()
        {
            using var game = AfterTurnOne();
            // Rewinding to the start of turn 2 restores the saved trampoline with its one use and
            // the flame from the Ranger's shot, with two of its four turns spent.
            game.Do("rewind");
            var report = game.Driver.Report();
            Assert.Contains("Prop: Trampoline at (0,2) (Trampoline: 1 use left)", report);
            Assert.Contains("Prop: Flame at (5,2) (Flame Turns 2/4)", report);

            // Turn 3 starts with the flame out; after a rewind the Ranger jumps off the trampoline and the turn goes on.
            game.Do("endturn", "rewind", "action deselect", "click 1 2", "click 0 2", "click 1 5", "click 1 5");
            Assert.Equal(new Vector2Int(1, 5), Game.Cell(game.Player("Ranger")));
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void MineDoesNotGoOffUnderAUnitThatOnlyWalksAcrossIt()
        {
            using var game = PropsMission();
            var gunner = game.Player("Gunner");
            // The Ranger steps from (1,1) to (2,1) to clear the way. Pointing at (1,1) then
            // previews a Gunner path that crosses the mine cell.
            game.Do("click 1 1", "click 2 1", "action deselect", "click 1 3", "point 1 1");
            Assert.True(game.Mission.PathReference.TryGetPath(gunner, out var path));
            Assert.Contains(NodeAt(game, MissionBuilder.MineCell), path.path.Nodes);

            game.Do("click 1 1");

            Assert.Equal(new Vector2Int(1, 1), Game.Cell(gunner));
            // The Gunner's health is still 12, and the mine stays on its node, because the Gunner
            // only passed over it.
            Assert.Equal(12, gunner.HP);
            Assert.True(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, MissionBuilder.MineCell), out LandMine _));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void CrateShotDownGivesNoMoreCover()
        {
            using var game = PropsMission();
            var grunt = game.EnemyAt(5, 2);
            Assert.Equal('C', MapMark(game, MissionBuilder.CrateCell));
            // The Ranger fires from (2,3) at (5,3) and brings the crate down.
            game.Do("click 1 1", "click 2 3", "action attack", "click 5 3");

            Assert.False(game.Flow.TacticMap.TryFindPropModule(NodeAt(game, MissionBuilder.CrateCell), out Destructible _));
            Assert.NotEqual('C', MapMark(game, MissionBuilder.CrateCell));

            game.Do("action deselect", "click 1 3", "click 3 2", "action attack", "point 5 2");
            Assert.True(game.Mission.AttackPreview.TryGetDamage(new SEntity(grunt), out var preview));
            Assert.Equal(0, preview.damageReductionCover);
            game.Do("click 5 2");

            // With no cover, the whole shotgun hit of 6 lands on the Grunt.
            Assert.Equal(MissionBuilder.GruntHealth - ShotgunDamage, grunt.HP);
            Assert.Empty(game.Faults);
        }

        #endregion
    }
}
