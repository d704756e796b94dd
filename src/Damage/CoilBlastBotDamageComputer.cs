/*
 * Damage computer asset configured in the inspector with a bot ability, a list of coil blast
 * abilities and a set of modifiers. It is listed under the tactic map damage menu.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    [CreateAssetMenu(fileName = nameof(CoilBlastBotDamageComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(CoilBlastBotDamageComputer))]
    internal class CoilBlastBotDamageComputer : DamageComputer
    {
        [SerializeField]
        private Ability _bot;
        [SerializeField]
        private List<Ability> _coilBlasts;
        [SerializeField]
        private Modifiers _modifiers;

        protected override void Compute(DamageContext context)
        {
        }
    }
}
