using System;
using Rentetor.Tools;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Vehicles;
using UnityEngine;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// The modifiers a unit's ability gives, per vehicle, while the unit rides that vehicle.
    /// </summary>
    [CreateAssetMenu(fileName = "AbilityVehicleModifiersTable", menuName = "ValleLia/Abilities/AbilityVehicleModifiersTable")]
    public class AbilityVehicleModifiersTable : RentetorScriptableObject
    {
        [Serializable] private class VehicleModifiers : Rentetor.Tools.Generic.SerializedDictionary<VehicleSheet, Modifiers> { }
        [Serializable] private class AbilityVehicleModifiers : Pair<Ability, VehicleModifiers> { }
        [Serializable] private class SerializedAbilityVehicleModifiersDictionary : SerializedDictionary<Ability, VehicleModifiers, AbilityVehicleModifiers> { }

        [SerializeField] private SerializedAbilityVehicleModifiersDictionary _entries = new SerializedAbilityVehicleModifiersDictionary();

        /// <summary>
        /// Sets modifiers only when the ability has some for the vehicle, and leaves them as they
        /// were otherwise. The table's own set is handed out, so it can be removed again.
        /// </summary>
        public bool TryGetValue(Ability ability, VehicleSheet vehicle, ref Modifiers modifiers)
        {
            if (ability != null && vehicle != null
                && _entries.TryGetValue(ability, out var vehicleModifiers)
                && vehicleModifiers.TryGetValue(vehicle, out var found))
            {
                modifiers = found;
                return true;
            }

            return false;
        }
    }
}
