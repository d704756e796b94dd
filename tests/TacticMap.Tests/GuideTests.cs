/*
 * Plays the guided mission through host commands and checks what the UI, GUI, flow state, unit HP
 * and ammo show afterwards; every test ends by asserting that no fault was logged. The Jobs tests
 * show features working, and the Rules tests show the same features refusing input or staying
 * within limits. Debug mode is read from static state that outlives a game, and clicking its label
 * flips it, so the helpers read the mode before clicking.
 */
using Rentetor.Tools.IMGUI;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The guided mission (--guide): tutorials, the narrator's speech bubbles, the strategic asset and the admin window,
    /// played with the host's commands; then the rules they rest on.
    /// </summary>
    public class GuideTests
    {
        /// <summary>
        /// Only a fragment of the tutorial's text, matched as a substring of the UI dump, so the
        /// tests can check both that it shows and that it is gone.
        /// </summary>
        private const string LeverTutorial = "Levers can be pulled";

        /// <summary>Opens the admin window and sets its debug mode.</summary>
        private static void OpenAdmin(Game game, bool debugMode)
        {
            game.Do("action Admin");
            SetDebugMode(game, debugMode);
        }

        /// <summary>
        /// Sets the debug mode of the open admin window by clicking its label; the mode is shared by every window, so
        /// kept from an earlier game.
        /// </summary>
        private static void SetDebugMode(Game game, bool on)
        {
            // Clicking the label flips the mode, so an unconditional click would turn it off again
            // whenever an earlier game had left it on.
            if (BaseAdminInterface.ActiveDebug != on)
            {
                game.Do("gui Debug mode");
            }
        }

        #region Jobs

        [Fact]
        public void TutorialTextShowsOnceItsConditionHoldsAndHidesOnceTheTutorialIsDone()
        {
            using var game = new Game("--guide");
            Assert.DoesNotContain(LeverTutorial, game.Driver.Ui());

            // The pointer's first move offers the tutorials whose conditions hold: the map has a lever.
            game.Do("click 1 1");
            // No tutorial shows before this first click, even though the lever is on the map from
            // the start.
            Assert.Contains(LeverTutorial, game.Driver.Ui());

            // Pointing at the lever is what it asks.
            game.Do("click 1 3", "start", "point 2 6");
            Assert.DoesNotContain(LeverTutorial, game.Driver.Ui());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void FreeingThePrisonerShowsTheNarratorsLineInASpeechBubbleForItsTime()
        {
            using var game = new Game("--guide");
            game.GunnerToTheYard();
            Assert.DoesNotContain("One more for the team", game.Driver.Ui());

            // The Gunner is still selected on (1,6) from GunnerToTheYard; these clicks lead it to
            // the prisoner on (4,7) and free it.
            game.Do("click 1 6", "click 3 7", "click 4 7");

            Assert.True(game.Prisoner.Rescued);
            var ui = game.Driver.Ui();
            Assert.Contains("Margaret:", ui);
            Assert.Contains("One more for the team", ui);
            // Waits long enough for the bubble's time to run out, so the line must be gone
            // afterwards.
            game.Do("wait 300");
            Assert.DoesNotContain("One more for the team", game.Driver.Ui());
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void StrategicAssetPickedFromItsBarHealsTheWoundedUnitItIsUsedOn()
        {
            using var game = new Game("--guide");
            game.Deploy().Do("endturn");
            var ranger = game.Player("Ranger");
            var wounded = ranger.HP;
            // The enemies' turn has already wounded the Ranger; without this the heal would have
            // nothing to show.
            Assert.True(wounded < 10);

            game.Do("action StrategicAsset1");
            Assert.Equal("StrategicAsset", game.State);
            Assert.Contains(new Vector2Int(1, 1), game.ShownAction);

            game.Do("click 1 1");

            // The heal is capped at the maximum of 10: a Ranger on 7 healed by 5 should end on 10,
            // not 12.
            Assert.Equal(Mathf.Min(wounded + MissionBuilder.MedkitHeal, 10), ranger.HP);
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void AdminDefeatCheatEndsTheMissionInADefeatOnceDebugModeIsToggledByItsLabel()
        {
            using var game = new Game("--guide");
            game.Deploy();
            OpenAdmin(game, false);
            // While debug mode is off, the window does not draw the Defeat button at all.
            Assert.DoesNotContain("\"Defeat\"", game.Driver.Gui());

            game.Do("gui Debug mode");
            Assert.Contains("toggle \"Debug mode\" on", game.Driver.Gui());
            game.Do("gui Defeat");

            Assert.Equal("End", game.State);
            Assert.Equal("Defeat", game.Driver.MissionStatus());
            Assert.Empty(game.Faults);
        }

        #endregion

        #region Rules

        [Fact]
        public void CheatsAreRefusedWhileDebugModeIsOff()
        {
            using var game = new Game("--guide");
            game.Deploy();
            OpenAdmin(game, false);

            // Tries each cheat both as an action and as a GUI click; none of them may take effect.
            game.Do("action Defeat", "action RemoveActionPoints", "gui Defeat");

            Assert.Equal("Idle", game.State);
            Assert.All(game.Enemies, e => Assert.Equal(1, e.AttackPoints));

            SetDebugMode(game, true);
            game.Do("action RemoveActionPoints");
            Assert.All(game.Enemies, e => Assert.Equal(0, e.AttackPoints));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void StrategicAssetIsRefusedOnAUnitOutOfItsRange()
        {
            using var game = new Game("--guide");
            game.GunnerToTheYard();
            var gunner = game.Player("Gunner");
            var hp = gunner.HP;

            game.Do("action StrategicAsset1");
            Assert.DoesNotContain(new Vector2Int(1, 6), game.ShownAction);
            // The Gunner is out of range, so this click is refused and the asset stays picked.
            game.Do("click 1 6");

            Assert.Equal("StrategicAsset", game.State);
            Assert.Equal(hp, gunner.HP);

            // The Ranger on (1,1) is in range, so this click uses the asset and returns the flow
            // to Idle.
            game.Do("click 1 1");
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        /// <summary>The host's rifles hold 10 of 30 rounds; a refill is one magazine of 10.</summary>
        [Fact]
        public void AdminAmmoRefillAddsOneMagazineNotTheWholeReserve()
        {
            using var game = new Game("--guide");
            game.Deploy();
            OpenAdmin(game, true);
            var rifle = game.Player("Ranger").EquippedWeapon;
            Assert.Equal(10, rifle.CurrentAmmo);

            game.Do("gui Ammo");

            // 10 + 10 = 20 rounds; refilling the whole reserve would give 30.
            Assert.Equal(20, rifle.CurrentAmmo);
            Assert.Empty(game.Faults);
        }

        #endregion
    }
}
