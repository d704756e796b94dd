using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Damage
{
    /// <summary>
    /// Overload: an attack with the overload ability whose area holds an electric mine overloads that mine, and
    /// every target it damages takes the overload modifiers.
    /// </summary>
    [CreateAssetMenu(fileName = nameof(OverloadDamageComputer), menuName = "ValleLia/TacticMap/Damage/" + nameof(OverloadDamageComputer))]
    public class OverloadDamageComputer : DamageComputer
    {
        [SerializeField] private Ability _overload;
        [SerializeField] private Modifiers _modifiers = new Modifiers();

        protected override void Compute(DamageContext context)
        {
            if (context.AttackContext != null && Overload(context.AttackContext, out _))
            {
                context.Modifiers.Add(_modifiers);
            }
        }

        /// <summary>
        /// Whether the attack overloads a mine, and the first mine of its area that it overloads.
        /// </summary>
        public bool Overload(AttackContext attack, out ElectricMine mine)
        {
            mine = null;
            if (attack == null || attack.Graph == null || !attack.HasAbility(_overload))
            {
                return false;
            }

            foreach (var node in attack.AoeContext.Nodes)
            {
                if (attack.Graph.TryFindPropModule(node, out mine))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
