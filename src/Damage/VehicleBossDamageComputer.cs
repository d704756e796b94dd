/*
 * Adds configured modifiers when the attacker is in a vehicle and the target has the _boss
 * ability; otherwise the context is left unchanged.
 */
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Abilities;

namespace Rentetor.ValleLia.TacticMap.Damage {
    internal class VehicleBossDamageComputer : DamageComputer {
        [Header("Conditions")]
        [SerializeField] private Ability _boss;

        [Header("Effect")]
        [SerializeField] private Modifiers _modifiers;

        protected override void Compute(DamageContext context) {
            if (context.Attacker.IsInVehicle() == false || context.CurrentTarget.HasAbility(_boss) == false) { return; }

            context.Modifiers.Add(_modifiers);
        }
    }
}
