/*
 * Plays short sequences and reads the interface through the driver's text dump, checking unit
 * bars, the selected-unit panel, the squad and action bars, tooltips and the objectives panel. The
 * Objects helper cuts the dump into blocks by indentation. Each assertion therefore looks at one
 * printed object and its children instead of the whole text, which stops two similar items, such
 * as the two Grunts, from masking each other.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The interface's panels as the host's `ui` command prints them while the mission is played.
    /// </summary>
    public class UiTests
    {
        [Fact]
        public void UiShowsTheGruntsHpBarAtItsNewValueAndTheAttackersSpentAction()
        {
            using var game = new Game();
            game.Deploy().Do("click 1 1", "click 3 2");
            // After its move the Ranger still has its action.
            Assert.Contains("HasAction: bool true", Objects(game, "SelectedUnit").Single());

            game.Do("action attack", "click 5 2");

            Assert.Equal(2, game.EnemyAt(5, 2).HP);
            var grunts = Objects(game, "UnitItem(Clone)").Where(item => item.Contains("Name: \"Grunt\"")).ToList();
            Assert.Equal(2, grunts.Count);
            // Only the hit Grunt prints a fill: 2 of 6 HP gives 0.33. The untouched one prints no
            // Fill line.
            Assert.Single(grunts, item => item.Contains("Fill: fill 0.33"));
            Assert.Single(grunts, item => !item.Contains("Fill:"));
            var panel = Objects(game, "SelectedUnit").Single();
            Assert.Contains("Name: \"Ranger\"", panel);
            Assert.Contains("HasAction: bool false", panel);
            Assert.Contains("Ammo: \"9/30\"", panel);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void AimingAtAUnitPreviewsTheDamageOnItsBarUntilThePointerLeavesIt()
        {
            using var game = new Game();
            game.Deploy().Do("click 1 1", "click 3 2", "action attack", "point 5 2");

            var aimed = Objects(game, "UnitItem(Clone)").Single(item => item.Contains("Targeted: bool true"));
            Assert.Contains("Name: \"Grunt\"", aimed);
            // The preview covers the bar from 0.33 to 1: a hit of 4 on 6 HP leaves 2, so the Grunt
            // survives.
            Assert.Contains("Damage: fill 0.33-1", aimed);
            Assert.Contains("Amount: \"4\"", aimed);
            Assert.Contains("HealthLeft: \"2\"", aimed);
            Assert.Contains("WillDie: bool false", aimed);
            // Only the aimed unit shows a damage amount.
            Assert.Single(Objects(game, "Amount"));

            game.Do("point 3 3");

            // Moving the pointer to an empty cell clears the target flag and the amount.
            Assert.DoesNotContain("Targeted: bool true", game.Driver.Ui());
            Assert.Empty(Objects(game, "Amount"));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void SquadBarItemSelectsItsUnitAndTheActionBarShowsThatUnitsWeaponsAndSpecialActions()
        {
            using var game = new Game();
            game.Deploy();
            // The bar lists the Ranger and then the Gunner, so "squad 2" selects the Gunner.
            Assert.Equal(new[] { "Ranger", "Gunner" }, Objects(game, "SquadItem(Clone)").Select(Name));

            game.Do("squad 2");

            Assert.Same(game.Player("Gunner"), game.Mission.SelectedCharacter.Object);
            var squad = Objects(game, "SquadItem(Clone)");
            Assert.Contains("Selected: bool true", squad[1]);
            Assert.Contains("Selected: bool false", squad[0]);
            Assert.Contains("Name: \"Gunner\"", Objects(game, "SelectedUnit").Single());
            Assert.Contains("Damage: \"Damage 6\"", Objects(game, "primary").Single());
            // The Gunner's secondary weapon item prints with its button off.
            Assert.Contains("WeaponItem(Clone): button off", Objects(game, "secondary").Single());
            var special = Objects(game, "SpecialActionItem(Clone)").Single();
            Assert.Contains("Name: \"Blast\"", special);
            Assert.Contains("Selected: bool false", special);

            game.Do("action special");

            Assert.Contains("Selected: bool true", Objects(game, "SpecialActionItem(Clone)").Single());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void HoveringAUnitOpensItsTooltipAndItsWeaponsDescriptionAfterADelayAndLeavingItClosesThem()
        {
            using var game = new Game();
            // The Ranger selected: the description is still of the hovered unit's own weapon.
            game.Deploy().Do("click 1 1", "action attack", "point 6 5");
            Assert.DoesNotContain("Name:", Objects(game, "UnitTooltip").Single());

            // Before the wait the tooltip prints no Name line. After it the hovered Grunt's
            // details and its own weapon description appear.
            game.Do("wait 40");

            var tooltip = Objects(game, "UnitTooltip").Single();
            Assert.Contains("Name: \"Grunt\"", tooltip);
            Assert.Contains("Health: \"HP 6/6\"", tooltip);
            Assert.Contains("Description: \"A garrison rifleman", tooltip);
            var description = Objects(game, "WeaponDescription").Single();
            Assert.Contains("Text: \"Grunt Rifle\\n", description);
            Assert.Contains("Ammo: \"10/30\"", description);

            // After the pointer leaves and the same wait passes, the tooltip flag turns false and
            // the weapon description disappears.
            game.Do("point 3 3", "wait 40");

            Assert.Contains("UnitTooltip: bool false", game.Driver.Ui());
            Assert.Empty(Objects(game, "WeaponDescription"));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ObjectivesPanelShowsTheSecondaryObjectiveCompletedOnceThePrisonerIsFreed()
        {
            using var game = new Game();
            game.GunnerToTheYard();
            var secondary = Objects(game, "Secondary").Single();
            Assert.Contains("Text: \"Free the prisoners\"", secondary);
            Assert.Contains("OnGoing: bool true", secondary);

            // The Gunner is selected and moved to (3, 7), then frees the prisoner on the
            // neighbouring cell (4, 7).
            game.Do("click 1 6", "click 3 7", "click 4 7");

            secondary = Objects(game, "Secondary").Single();
            Assert.Contains("Completed: bool true", secondary);
            Assert.Contains("OnGoing: bool false", secondary);
            // The main objective is not affected and stays ongoing.
            Assert.Contains("OnGoing: bool true", Objects(game, "Main").Single());
            Assert.Empty(game.Faults);
        }

        /// <summary>
        /// Each object of that name the `ui` command prints, with the objects under it: its line and the more indented
        /// lines that follow it.
        /// </summary>
        private static List<string> Objects(Game game, string name)
        {
            // Carriage returns are removed so the dump splits into the same lines whatever its
            // line endings.
            var lines = game.Driver.Ui().Replace("\r", "").Split('\n');
            var objects = new List<string>();
            for (int i = 0; i < lines.Length; i++)
            {
                var text = lines[i].TrimStart();
                // A line matches when it is the name alone or the name followed by ':', so a
                // longer name that only begins with it does not match.
                if (text != name && !text.StartsWith(name + ":"))
                {
                    continue;
                }

                // The match's indent is the number of leading whitespace characters it had before
                // trimming.
                var indent = lines[i].Length - text.Length;
                var end = i + 1;
                // Following lines are taken while they are indented deeper than the match. The
                // first line at the same or a smaller indent ends the block, and so does an empty
                // line, whose indent is 0.
                while (end < lines.Length && lines[end].Length - lines[end].TrimStart().Length > indent)
                {
                    end++;
                }

                // One block is added per match, so a name printed several times yields several
                // blocks, in dump order.
                objects.Add(string.Join("\n", lines, i, end - i));
            }

            return objects;
        }

        /// <summary>The unit name an item shows.</summary>
        private static string Name(string item) => item.Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("Name: ")).Split('"')[1];
    }
}
