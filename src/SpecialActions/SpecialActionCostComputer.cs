/*
 * Computes a special action's cost. A unit with the limit breaker ability at maximum power gets
 * the cost run through the limit breaker modifiers; otherwise the cost is returned unchanged.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.SpecialActions
{
    public class SpecialActionCostComputer : RentetorScriptableObject
    {
        [UnityEngine.SerializeField] private SLimitBreaker _limitBreaker;

        public int GetModifiedCost(CharacterInstance unit, int cost)
        {
            if(unit?.IsNotNull() == true && unit.HasAbility(_limitBreaker.ability) && _limitBreaker.applyAdrenaline.IsAtMaxPower(unit))
            {
                cost = _limitBreaker.modifiers.GetModifiedValue(null, cost);
            }

            return cost;
        }
    }
}
