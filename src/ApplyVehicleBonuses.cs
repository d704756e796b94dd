/*
 * Applies or reverts the vehicle modifiers that a unit's own abilities grant, on both the vehicle
 * and the unit. For each ability the unit reports, the modifiers table is looked up with that
 * ability and the vehicle's sheet. Abilities with no entry are skipped. A match pushes the same
 * modifiers to the vehicle and the unit with the caller's toggle. SetBonuses is a coroutine that
 * also plays an ability feedback after each match when toggle is true, while SetBonusesImmediate
 * does the same modifier work without yielding or feedback.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Vehicles;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap {
    [CreateAssetMenu(fileName = "ApplyVehicleBonuses", menuName = "ValleLia/TacticMap/Vehicles/ApplyVehicleBonuses")]
    internal class ApplyVehicleBonuses : RentetorScriptableObject {
        [SerializeField] private AbilityVehicleModifiersTable _vehicleModifiersTable;

        internal IEnumerator SetBonuses(CharacterInstance unit, VehicleInstance vehicle, bool toggle) {
            var sheet = vehicle.Sheet;
            // One Modifiers value is reused across iterations; TryGetValue fills it by ref, and it
            // is used only when the lookup succeeds.
            var modifiers = default(Modifiers);
            // In this iterator the pooled list stays borrowed while the coroutine is suspended at
            // a yield, and returns to the pool only when the loop ends or the enumerator is
            // disposed.
            using (var abilities = PoolableList<Ability>.Pool()) {
                unit.FillAbilitiesSelf(abilities.List);
                foreach (var ability in abilities.List) {
                    if (!_vehicleModifiersTable.TryGetValue(ability, sheet, ref modifiers)) {
                        continue;
                    }
                    vehicle.AddModifiers(modifiers, toggle);
                    unit.AddModifiers(modifiers, toggle);
                    if (!toggle) {
                        continue;
                    }
                    yield return CharacterFeedback.FeedbackAbility(ability.DisplayName, unit, ability);
                }
            }
        }
        
        internal void SetBonusesImmediate(CharacterInstance unit, VehicleInstance vehicle, bool toggle) {
            var sheet = vehicle.Sheet;
            var modifiers = default(Modifiers);
            using (var abilities = PoolableList<Ability>.Pool()) {
                unit.FillAbilitiesSelf(abilities.List);
                foreach (var ability in abilities.List) {
                    if (!_vehicleModifiersTable.TryGetValue(ability, sheet, ref modifiers)) {
                        continue;
                    }
                    vehicle.AddModifiers(modifiers, toggle);
                    unit.AddModifiers(modifiers, toggle);
                }
            }
        }
    }
}
