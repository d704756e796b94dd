/*
 * During the enemy turn, when an attack kills at least one enemy or boss and some player unit has
 * jet lag, this cuts the adrenaline cost of every special action of each jet lag unit. Costs are
 * lowered through the tracked unit data. A feedback plays per unit when its text is set.
 */
using System.Collections;
using Rentetor.Tools;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "JetLagAttackPostProcessor", menuName = "ValleLia/TacticMap/AttackPostProcess/JetLagAttackPostProcessor")]
    internal class JetLagAttackPostProcessor : AttackPostProcessor
    {
        [SerializeField]
        private TacticMapFlowManager    _flow;
        [SerializeField]
        private CharacterParty          _playerParty;
        [SerializeField]
        private Ability                 _jetLag;
        [SerializeField]
        private int                     _specialActionsCostReduction = 2;
        [SerializeField]
        private UnitsTrackedData        _unitsData;
        [SerializeField]
        private string                  _feedback = "Jet Lag";

        protected override bool PostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            if (!_flow.IsEnemyTurn || attack.CountEnemiesOrBossKilledRecursive() <= 0 || !_playerParty.AnyHasAbility(_jetLag))
            {
                postProcess = null;
                return false;
            }

            postProcess = Perform();
            return true;
        }

        private IEnumerator Perform()
        {
            using (_playerParty.PoolUnitsWithAbility(_jetLag, out var unitsWithJetLag))
            {
                // Units are processed one at a time, and each finishes its feedback before the
                // next starts.
                foreach (CharacterInstance unitWithJetLag in unitsWithJetLag)
                    yield return ApplyBonus(unitWithJetLag);
            }
        }

        private IEnumerator ApplyBonus(CharacterInstance unit)
        {
            using (unit.PoolSpecialActions(true, out var specialActions))
            {
                foreach (SpecialActionProxy specialAction in specialActions)
                {
                    int originalSACost = specialAction.AdrenalineCost(unit, _unitsData);
                    // Clamped at zero. Example: with a reduction of 2, a cost of 3 becomes 1 and a
                    // cost of 1 becomes 0.
                    int adaptedSACost = Mathf.Max(0, originalSACost - _specialActionsCostReduction);

                    _unitsData.OverrideSpecialActionCost(unit, specialAction, adaptedSACost, 1);
                }

                // Skipped when the feedback text is null or whitespace. The cost changes above
                // still apply.
                if (!_feedback.IsNullOrWhitespace())
                    yield return CharacterFeedback.FeedbackAbility(_feedback, unit, _jetLag);
            }
        }
    }
}
