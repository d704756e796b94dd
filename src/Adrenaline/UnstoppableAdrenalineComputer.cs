/*
 * Gives the attacker a flat adrenaline bonus when its attack has the configured ability and at
 * least one target was killed. Kills are counted recursively from the base attack, not from this
 * attack alone. Path contexts add nothing.
 */
using Rentetor.ValleLia.Abilities;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Adrenaline
{
    [CreateAssetMenu(fileName = "UnstoppableAdrenalineComputer",
        menuName = "ValleLia/TacticMap/Adrenaline/UnstoppableAdrenalineComputer")]
    internal class UnstoppableAdrenalineComputer : AdrenalineComputer
    {
        [SerializeField] private Ability _unstoppable;
        [SerializeField] private int _bonusAdrenaline = 1;

        protected override void Compute(AdrenalineContext context, AttackContext attack)
        {
            if (attack.HasAbility(_unstoppable) && attack.GetBase().CountTargetsKilledRecursive() > 0)
                context.Add(attack.Attacker, _bonusAdrenaline);
        }

        protected override void Compute(AdrenalineContext context, PathContext path)
        {
        }
    }
}
