/*
 * Checks single rules of the tactic map through the Game host: deployment onto allowed cells, how
 * characteristic modifiers combine and come off again, movement range and paths around occupied
 * cells, attack range and spent actions, undo of a move, lever reach, special actions, and
 * adjacency for vehicles and prisoners. Most tests deploy the squad, send text commands, and
 * compare the state name, unit cells and shown cell sets with expected values. Two helpers build
 * those expectations independently of the game. ExpectedRange floods the grid step by step, and
 * Modifiers creates modifier assets on the fly.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using TacticMap.Host;
using UnityEngine;
using Xunit;
using static Rentetor.ValleLia.Characteristics.ModifierImplementation;

namespace TacticMap.Tests
{
    /// <summary>
    /// The rules the jobs rest on, with their branches and refusals, on the host's mission.
    /// </summary>
    public class RuleTests
    {
        #region Deployment

        [Fact]
        public void SquadDeploysOnlyOnDeploymentCellsAndTheMissionStartsOnceAllAreDeployed()
        {
            using var game = new Game();
            var ranger = game.Player("Ranger");
            // The start button must stay disabled until every unit is placed.
            var start = game.Mission.LButtons["start"];
            Assert.False(start.Interactable);

            // (4, 4) is not a deployment cell, so the click leaves the Ranger without a node.
            game.Do("click 4 4");
            Assert.Null(ranger.CurrentNode);

            game.Do("click 1 1");
            Assert.Equal(new Vector2Int(1, 1), Game.Cell(ranger));
            Assert.False(start.Interactable);
            // Pressing start with only one unit placed has no effect: the state stays PlaceUnits
            // and no turn has begun.
            game.Do("start");
            Assert.Equal("PlaceUnits", game.State);
            Assert.Equal(0, game.Flow.Turns);

            // Placing the Gunner on (1, 3) completes the squad and enables start.
            game.Do("click 1 3");
            Assert.True(start.Interactable);
        }

        #endregion

        #region Characteristics and modifiers

        [Fact]
        public void UnitValueIsTheSheetsBaseWithItsModifiersAppliedAdditionsFirstThenPercentagesThenCaps()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            var movement = Characteristic(ranger, "_movement");
            Assert.Equal(4, ranger.MaxMovementPoints);

            // From a base of 4: 4 + 2 = 6, and 50% of that gives 3. The percentage is listed
            // first, so additions apply before percentages whatever the list order.
            ranger.AddModifiers(Modifiers((movement, EModifierOperation.Percent, 50), (movement, EModifierOperation.Add, 2)));
            Assert.Equal(3, ranger.MaxMovementPoints);
            // The current movement points follow the new maximum as well.
            Assert.Equal(3, ranger.MovementPoints);

            // All four modifiers now apply: (4 + 2 + 10) at 50% gives 8, and the SetMax cap of 2
            // then brings it to 2. So caps come last.
            ranger.AddModifiers(Modifiers((movement, EModifierOperation.SetMax, 2), (movement, EModifierOperation.Add, 10)));
            Assert.Equal(2, ranger.MaxMovementPoints);
        }

        [Fact]
        public void AddingThenRemovingModifiersLeavesTheUnitsValuesAsTheyWere()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            var health = Characteristic(ranger, "_health");
            var movement = Characteristic(ranger, "_movement");
            var range = Characteristic(ranger, "_range");
            string Values() => $"HP {ranger.HP} MP {ranger.MovementPoints}/{ranger.MaxMovementPoints} range {ranger.AttackRange}";
            var original = Values();
            // The attack range prints as a pair, and the modifiers below change only its second
            // value.
            Assert.Equal("HP 10 MP 4/4 range (1, 5)", original);
            var tougher = Modifiers((health, EModifierOperation.Add, 4), (movement, EModifierOperation.Add, 1));
            var capped = Modifiers((movement, EModifierOperation.SetMax, 3), (range, EModifierOperation.Add, 1));

            // The second argument adds the Modifiers object when true and takes the same object
            // off when false.
            ranger.AddModifiers(tougher, true);
            Assert.Equal("HP 14 MP 5/5 range (1, 5)", Values());
            ranger.AddModifiers(capped, true);
            ranger.AddModifiers(tougher, false);
            // Only tougher has been taken off. HP is back to 10, movement is capped at 3, and the
            // range reads 5 + 1 = 6.
            Assert.Equal("HP 10 MP 3/3 range (1, 6)", Values());
            ranger.AddModifiers(capped, false);
            Assert.Equal(original, Values());

            // Pool applies the modifiers for the length of the using block. Leaving the block
            // restores the original values.
            using (AddModifiersScope.Pool(ranger, tougher))
            {
                Assert.Equal("HP 14 MP 5/5 range (1, 5)", Values());
            }

            Assert.Equal(original, Values());
        }

        /// <summary>
        /// Returns the characteristic object stored in the unit's field of that name. The modifiers
        /// built below target that object.
        /// </summary>
        private static Characteristic Characteristic(CharacterInstance unit, string field) => unit.Get<Characteristic>(field);

        private static Modifiers Modifiers(params (Characteristic characteristic, EModifierOperation operation, int value)[] entries)
        {
            var modifiers = new Modifiers();
            foreach (var (characteristic, operation, value) in entries)
            {
                // Each entry becomes a CharacteristicModifier asset named after its
                // characteristic, operation and value, with its private fields set by name.
                modifiers.Add(Scene.Asset<CharacteristicModifier>($"{characteristic.name} {operation} {value}")
                    .Set("_characteristic", characteristic)
                    .Set("_modifier", new ModifierImplementation(operation, value)));
            }

            return modifiers;
        }

        #endregion

        #region Paths

        [Fact]
        public void MovementRangeAndPathsGoAroundOccupiedCells()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            game.Do("click 1 1");

            // (1, 4) is 3 straight steps from (1, 1), but (1, 3) is occupied. The way round by
            // column 0 needs 5 points against the Ranger's 4, so (1, 4) is out of range.
            Assert.Equal(ExpectedRange(game, ranger), game.ShownRange);
            Assert.DoesNotContain(new Vector2Int(1, 4), game.ShownRange);

            // Pointing at (0, 4) gives the path (0, 1), (0, 2), (0, 3), (0, 4): cost 4, clear of
            // (1, 3).
            game.Do("point 0 4");
            Assert.True(game.Mission.PathReference.TryGetPath(ranger, out var path));
            Assert.Equal(4, path.Cost);
            Assert.DoesNotContain(path.path.Nodes, n => n.Coordinates.x == 1 && n.Coordinates.y == 3);

            // The click on out-of-range (1, 4) leaves the Ranger in place.
            game.Do("click 1 4");
            Assert.Equal(new Vector2Int(1, 1), Game.Cell(ranger));
        }

        [Fact]
        public void MovementRangeGoesAroundTheLeversObstacle()
        {
            using var game = new Game();
            game.Deploy();
            var gunner = game.Player("Gunner");
            // The Gunner moves to (2, 5), the turn ends, and the next click selects it again with
            // full points near the lever.
            game.Do("click 1 3", "click 2 5", "endturn", "click 2 5");
            Assert.Equal("Movement", game.State);

            Assert.Equal(ExpectedRange(game, gunner), game.ShownRange);
            Assert.DoesNotContain(MissionBuilder.LeverCell, game.ShownRange);
            Assert.DoesNotContain(new Vector2Int(2, 7), game.ShownRange);
        }

        /// <summary>
        /// The cells the unit can reach with its movement points, a step to a side neighbour costing one point, without
        /// entering a cell something else stands on.
        /// </summary>
        private static HashSet<Vector2Int> ExpectedRange(Game game, CharacterInstance unit)
        {
            // This is a breadth-first flood. Each step adds the new side neighbours of the
            // previous frontier, so after N steps reached holds every free cell within N moves.
            // For example, with 1 point from (0, 0) and nothing taken, it yields (0, 0), (0, 1)
            // and (1, 0).
            var start = Game.Cell(unit).Value;
            var taken = game.Taken();
            var reached = new HashSet<Vector2Int> { start };
            var frontier = reached.ToList();
            for (int step = 0; step < unit.MovementPoints; step++)
            {
                // reached.Add serves as the visited check: it returns false for a cell already
                // reached, which keeps that cell out of the new frontier. Cells outside the
                // RoomSize square and cells in game.Taken() are never entered.
                frontier = frontier.SelectMany(c => new[] { c + Vector2Int.up, c + Vector2Int.down, c + Vector2Int.left, c + Vector2Int.right })
                    .Where(c => c.x >= 0 && c.y >= 0 && c.x < MissionBuilder.RoomSize && c.y < MissionBuilder.RoomSize && !taken.Contains(c) && reached.Add(c))
                    .ToList();
            }

            return reached;
        }

        #endregion

        #region Attacks

        /// <summary>The Gunner's shotgun reaches 2 cells and the Ranger's rifle 5, along the four lines of their cell.</summary>
        [Theory]
        [InlineData("Gunner", "click 1 3|click 2 2", 2, 2)]
        [InlineData("Ranger", "click 1 1", 1, 1)]
        public void TargetOutOfTheWeaponsRangeOrOffItsLinesCannotBeAttacked(string attacker, string approach, int x, int y)
        {
            using var game = new Game();
            game.Deploy();
            var unit = game.Player(attacker);
            var grunt = game.EnemyAt(5, 2);
            // The approach commands are separated by '|'. They select and place the attacker, and
            // "action attack" then opens targeting.
            game.Do(approach.Split('|')).Do("action attack");
            Assert.Equal(new Vector2Int(x, y), Game.Cell(unit));
            Assert.Equal("Attack", game.State);
            // The Gunner at (2, 2) is on the row of (5, 2) but 3 cells away, beyond its 2. The
            // Ranger at (1, 1) shares neither row nor column with (5, 2).
            Assert.DoesNotContain(new Vector2Int(5, 2), game.ShownAttack);

            // The refused click leaves the Grunt at 6 HP, keeps the attack point unspent and
            // leaves targeting open.
            game.Do("click 5 2");

            Assert.Equal(6, grunt.HP);
            Assert.Equal(1, unit.AttackPoints);
            Assert.Equal("Attack", game.State);
        }

        [Fact]
        public void UnitThatHasSpentItsActionCannotAttackAgain()
        {
            using var game = new Game();
            game.Deploy();
            var grunt = game.EnemyAt(5, 2);
            // From (1, 2) the Grunt is 4 cells along the row, within the Ranger's 5. The hit takes
            // it from 6 to 2 HP.
            game.Do("click 1 1", "click 1 2", "action attack", "click 5 2");
            Assert.Equal(2, grunt.HP);

            // A second attack with no attack points left is not entered, and the HP stays the
            // same.
            game.Do("action attack", "click 5 2");

            Assert.NotEqual("Attack", game.State);
            Assert.Equal(2, grunt.HP);
        }

        #endregion

        #region Undo

        [Theory]
        [InlineData("action undo")]
        [InlineData("cancel")]
        public void UndoTakesBackTheUnitsLatestMove(string undo)
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            // The move from (1, 1) to (3, 2) costs 3 of the 4 points.
            game.Do("click 1 1", "click 3 2");
            Assert.Equal(1, ranger.MovementPoints);

            game.Do(undo);

            Assert.Equal(new Vector2Int(1, 1), Game.Cell(ranger));
            Assert.Equal(4, ranger.MovementPoints);
            Assert.Equal("Movement", game.State);
            // After the undo, (4, 1) also costs 3 from (1, 1), leaving 1. This shows the points
            // were fully given back.
            game.Do("click 4 1");
            Assert.Equal(new Vector2Int(4, 1), Game.Cell(ranger));
            Assert.Equal(1, ranger.MovementPoints);
        }

        [Fact]
        public void AfterAnUndoTheMovementRangeIsShownFromTheUnitsCellAgain()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            game.Do("click 1 1", "click 3 2", "action undo");

            // The range is recomputed from (1, 1) with the restored points and must match the
            // independent flood.
            Assert.Equal(ExpectedRange(game, ranger), game.ShownRange);
            Assert.Empty(game.Faults);
        }

        [Theory]
        [InlineData("click 1 3|click 2 3|click 3 2")]
        [InlineData("action attack|click 5 2|click 3 2")]
        public void UndoRefusesAMoveThatIsNoLongerTheLatestAction(string since)
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            // Either the Gunner moves or the Ranger attacks. Both sequences end by clicking the
            // Ranger at (3, 2), so undo is tried with the Ranger selected again.
            game.Do("click 1 1", "click 3 2").Do(since.Split('|'));
            Assert.Same(ranger, game.Mission.SelectedCharacter.Object);
            // Snapshot of both units' cells, the Ranger's points and the Grunt's HP. Neither undo
            // nor cancel may change any of them.
            var before = $"{Game.Cell(ranger)} MP {ranger.MovementPoints} {Game.Cell(game.Player("Gunner"))} {game.EnemyAt(5, 2).HP}";

            game.Do("action undo", "cancel");

            Assert.Equal(before, $"{Game.Cell(ranger)} MP {ranger.MovementPoints} {Game.Cell(game.Player("Gunner"))} {game.EnemyAt(5, 2).HP}");
        }

        #endregion

        #region Props

        [Fact]
        public void LeverOutOfReachIsNotPulled()
        {
            using var game = new Game();
            game.Deploy();
            var lever = game.Flow.TacticMap.GetNodeAt2DCoordinates(MissionBuilder.LeverCell);

            game.Do("click 1 3", "click 1 5", "click 2 6");

            // The Gunner ends 2 cells from the lever, and at that distance the interaction is not
            // entered.
            Assert.Equal(2, Game.Distance(Game.Cell(game.Player("Gunner")).Value, MissionBuilder.LeverCell));
            // The lever's cell still holds its Interactible, so the refusal comes from distance
            // and not from a missing prop.
            Assert.True(game.Flow.TacticMap.TryFindPropModule(lever, out Interactible _));
            Assert.NotEqual("Interact", game.State);
        }

        #endregion

        #region Special actions

        [Fact]
        public void UnitThatHasSpentItsActionCannotUseItsSpecialAction()
        {
            using var game = new Game();
            game.Deploy();
            var ranger = game.Player("Ranger");
            game.Do("click 1 1", "click 1 2", "action attack", "click 5 2");
            Assert.Equal(0, ranger.AttackPoints);

            // With 0 attack points the special action is not entered, no target cells are shown
            // and no bonus movement is granted.
            game.Do("action special", "click 1 3");

            Assert.NotEqual("SpecialAction", game.State);
            Assert.Empty(game.ShownAction);
            Assert.False(ranger.HasBonusMovement);
        }

        #endregion

        #region Vehicles and prisoners

        /// <summary>The jeep is a diagonal neighbour of (1,6); the prisoner two cells along the line of (2,7).</summary>
        [Theory]
        [InlineData("click 0 7")]
        [InlineData("click 2 7|click 4 7")]
        public void UnitCannotEnterAVehicleOrFreeAPrisonerThatIsNotNextToIt(string commands)
        {
            using var game = new Game();
            game.GunnerToTheYard();
            var gunner = game.Player("Gunner");

            // The first command selects the Gunner at (1, 6). The others either click the jeep
            // from a diagonal, or move to (2, 7) and click the prisoner two cells along the row.
            game.Do("click 1 6").Do(commands.Split('|'));

            Assert.Null(gunner.Vehicle);
            Assert.Null(game.Jeep.Occupant);
            Assert.False(game.Prisoner.Rescued);
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.SecondaryStatus);
        }

        [Fact]
        public void UnitCannotLeaveAVehicleItHasDrivenThisTurn()
        {
            using var game = new Game();
            game.GunnerToTheYard();
            var gunner = game.Player("Gunner");
            // The Gunner walks to (1, 7) and enters the jeep at (0, 7). It is then selected again
            // and drives the jeep to (0, 5).
            game.Do("click 1 6", "click 1 7", "click 0 7", "action deselect", "click 0 7", "click 0 5");
            Assert.Equal(new Vector2Int(0, 5), Game.Cell(gunner));

            // The attempt to step out onto (1, 5) is refused: the Gunner stays in the jeep at (0,
            // 5), and the state returns to Idle.
            game.Do("click 1 5");

            Assert.Same(game.Jeep, gunner.Vehicle);
            Assert.Equal(new Vector2Int(0, 5), Game.Cell(gunner));
            Assert.Equal("Idle", game.State);
        }

        #endregion
    }
}
