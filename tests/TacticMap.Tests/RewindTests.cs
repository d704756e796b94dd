/*
 * Plays turns with the host's commands, rewinds, and compares units, enemies, objectives,
 * vehicles, statuses and counters against their turn-start values. TrackedData reads the flow's
 * private rewind data by field name, and RewindsLeft reads the count of uses left from it. Some
 * tests spend every rewind and then check that one more is refused.
 */
using System.Linq;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using TacticMap.Host;
using UnityEngine;
using Xunit;

namespace TacticMap.Tests
{
    /// <summary>
    /// The rewind: the mission saved as each player turn starts, put back by the rewind button while the difficulty's
    /// rewinds last. A rewind makes the units anew, so they are looked up again after it.
    /// </summary>
    public class RewindTests
    {
        /// <summary>
        /// This is the first spawn cell, where a rewind on turn 1 puts the Ranger back.
        /// </summary>
        private static readonly Vector2Int RangerStart = MissionBuilder.PlayerSpawnCells[0];

        /// <summary>
        /// The data sits in a private field of the flow and is read by its name, so renaming the
        /// field breaks these tests.
        /// </summary>
        private static UnitsTrackedData TrackedData(Game game) => game.Flow.Get<UnitsTrackedData>("_unitsTrackedData");

        private static int RewindsLeft(Game game)
        {
            // Only the count from the out parameter is kept; the bool result is dropped.
            TrackedData(game).HasUsesLeft(out var left);
            return left;
        }

        [Fact]
        public void RewindUndoesAMoveAndAnAttackBackToTheTurnsStartAndSpendsOneRewind()
        {
            using var game = new Game();
            game.Deploy().Do("click 1 1", "click 3 2", "action attack", "click 5 2");
            // The Ranger's hit of 4 leaves the Grunt with 6 - 4 = 2.
            Assert.Equal(6 - 4, game.EnemyAt(5, 2).HP);

            game.Do("rewind");

            // The Ranger is looked up again after the rewind, because the old reference no longer
            // applies.
            var ranger = game.Player("Ranger");
            Assert.Equal(RangerStart, Game.Cell(ranger));
            Assert.Equal(4, ranger.MovementPoints);
            Assert.Equal(1, ranger.AttackPoints);
            Assert.Equal(6, game.EnemyAt(5, 2).HP);
            Assert.Equal(MissionBuilder.RewindsPerMission - 1, RewindsLeft(game));
            Assert.Equal(1, game.Flow.Turns);
            Assert.Equal("Idle", game.State);

            // The turn goes on from its start: the Ranger, its range shown again, walks and shoots again.
            game.Do("click 1 1");
            Assert.NotEmpty(game.ShownRange);
            game.Do("click 3 2", "action attack", "click 5 2");
            Assert.Equal(new Vector2Int(3, 2), Game.Cell(ranger));
            Assert.Equal(6 - 4, game.EnemyAt(5, 2).HP);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ARewindIsRefusedOnceNoneIsLeft()
        {
            using var game = new Game();
            // Two rewinds on turn 1 spend every rewind the mission gives, so none is left and the
            // button is disabled.
            game.Deploy().Do("rewind", "rewind");
            Assert.Equal(0, RewindsLeft(game));
            Assert.False(game.Mission.Buttons["rewind"].interactable);

            // A further rewind after a move changes nothing, and only a log line reports it.
            game.Do("click 1 1", "click 3 2", "rewind");

            Assert.Equal(new Vector2Int(3, 2), Game.Cell(game.Player("Ranger")));
            Assert.Equal(MissionBuilder.RewindsPerMission, TrackedData(game).UsedRewindsCount());
            Assert.Contains("(the rewind button is disabled now)", game.Log);
            Assert.Equal("Idle", game.State);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ARewindOnALaterTurnGoesBackToThatTurnsStartAndBringsBackAnEnemyKilledInIt()
        {
            using var game = new Game();
            // On turn 1 the Ranger moves to (1,2) and shoots the Grunt from 6 down to 2, then the
            // enemies' turn passes.
            game.Deploy().Do("click 1 1", "click 1 2", "action attack", "click 5 2", "endturn");
            // Turn 2: the Grunt in line has shot the Ranger, which is selected again and finishes it.
            var grunt = game.EnemyAt(5, 2);
            // Another 4 damage kills the Grunt that has 2 left.
            game.Do("action attack", "click 5 2");
            Assert.False(grunt.Alive);

            game.Do("rewind");

            var ranger = game.Player("Ranger");
            Assert.Equal(2, game.Flow.Turns);
            Assert.Equal(new Vector2Int(1, 2), Game.Cell(ranger));
            // Turn 2's save already includes the 3 damage the Grunt dealt on the enemies' turn, so
            // HP stays at 10 - 3.
            Assert.Equal(10 - 3, ranger.HP);
            Assert.Equal(1, ranger.AttackPoints);
            Assert.True(game.EnemyAt(5, 2).Alive);
            Assert.Equal(6 - 4, game.EnemyAt(5, 2).HP);
            Assert.Equal(2, game.Mission.EnemyParty.Instances.Count);
            // The kill is dropped from the tracked deaths along with the rest of the turn.
            Assert.Equal(0, TrackedData(game).GetDeathCount(game.EnemyAt(5, 2)));
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ARewindHoldsAgainAPrisonerFreedInTheTurnAndPutsBackInItsVehicleAUnitThatStartedTheTurnThere()
        {
            using var game = new Game();
            // GunnerToTheYard brings the Gunner to (1,6). It walks to (3,7), and the click on
            // (4,7) completes the secondary objective.
            game.GunnerToTheYard().Do("click 1 6", "click 3 7", "click 4 7");
            Assert.Equal(EObjectiveStatus.Completed, game.Flow.Objectives.SecondaryStatus);

            game.Do("rewind");

            Assert.False(game.Prisoner.Rescued);
            Assert.Equal(new Vector2Int(1, 6), Game.Cell(game.Player("Gunner")));
            Assert.Equal(EObjectiveStatus.OnGoing, game.Flow.Objectives.SecondaryStatus);

            // The Gunner enters the jeep and turn 3 starts with it there; the jeep drives a cell, then the turn is rewound.
            game.Do("click 1 6", "click 1 7", "click 0 7", "endturn", "action deselect", "click 0 7", "click 1 7");
            Assert.Equal(new Vector2Int(1, 7), Game.Cell(game.Player("Gunner")));

            game.Do("rewind");

            var gunner = game.Player("Gunner");
            Assert.Same(game.Jeep, gunner.Vehicle);
            Assert.Same(gunner, game.Jeep.Occupant);
            Assert.Equal(MissionBuilder.VehicleCell, Game.Cell(gunner));
            // The jeep's fuel is compared with the amount in turn 3's save, so the drive made
            // after that save is undone.
            Assert.Equal(20, game.Jeep.CurrentFuel);
            // Back inside, the Gunner carries the vehicle's weapon again.
            Assert.Equal("Mounted Gun", gunner.EquippedWeapon.Sheet.DisplayName);
            Assert.Empty(game.Faults);
        }

        [Fact]
        public void ARewindPutsBackATimedStatusAndMarksATargetOnce()
        {
            // Turn 3 of the miners' mission starts with the Gunner mummified.
            using var game = new Game("--miners");
            // Two endturns reach turn 3, and the rewind then restores that turn's own save.
            game.Deploy().Do("click 1 3", "click 4 3", "endturn", "endturn", "rewind");
            var mummy = Assert.Single(Game.Statuses(game.Player("Gunner")));
            Assert.Equal("Status mummy", mummy.Key.name);
            Assert.Equal(1, mummy.Value);
            Assert.Empty(game.Faults);

            // The factory marks the targets anew on a restore; their saved mark is not put back on top.
            using var targets = new Game("--objective", "killTargets");
            targets.Deploy().Do("rewind");
            var target = targets.EnemyAt(MissionBuilder.TargetCell.x, MissionBuilder.TargetCell.y);
            // The target carries exactly one Target status after the rewind, not two.
            Assert.Equal("Target", Assert.Single(target.Statuses.AllStatuses).name);
            Assert.Empty(targets.Faults);
        }

        [Fact]
        public void ARewindKeepsTheTimedRoomsTurnOfRevealTheBosssHitPointsAndTheBattlesSeed()
        {
            using var timed = new Game("--timed-room");
            timed.Deploy().Do("endturn", "rewind");
            // The room's count of turns left is kept across the rewind to the start of turn 2.
            Assert.Contains("Timed room: room_yard, 2 turn(s) left (it drops at the end of turn 3)", timed.Driver.Report());

            using var boss = new Game("--boss");
            boss.Deploy().Do("click 1 1", "click 2 4", "action attack", "click 5 4", "endturn", "rewind");
            // The boss's 4 damage from turn 1 is part of turn 2's save and stays.
            Assert.Equal(MissionBuilder.BossHealth - 4, boss.Driver.Boss.HealthPoints);

            using var objective = new Game("--objective", "killXEnemiesWithY");
            objective.Deploy();
            // The seed read before the rewind must match the one after it, so enemy picks that
            // depend on it stay the same.
            var seed = objective.Flow.TacticMap.EnemiesSpawnSeed;
            objective.Do("rewind");
            Assert.Equal(seed, objective.Flow.TacticMap.EnemiesSpawnSeed);
            Assert.Empty(timed.Faults.Concat(boss.Faults).Concat(objective.Faults));
        }
    }
}
