/*
 * Heals party units that have _requiredAbility and made no frag this turn, optionally skipping
 * units already at full life. The same IsValid check first decides whether a coroutine is returned
 * at all. It runs again for each unit inside the coroutine, so a unit's state at heal time is what
 * counts. Heals play one after another, each restoring _restoredHPs.
 */
using System.Collections;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.TacticMap;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Heal;
using Rentetor.Tools.FSM;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "VacationFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/VacationFlowPostProcessor")]
    internal class VacationFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private CharacterParty _party = default;
        [SerializeField] private Ability _requiredAbility = default;
        [SerializeField] private UnitsTrackedData _unitsData = default;
        [SerializeField] private HealManager _healManager = default;
        [SerializeField] private IntValueRef _restoredHPs = default;
        [SerializeField] private bool _dontActivateIfFullLife = default;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            // Returns true as soon as any unit qualifies; false only when none does.
            foreach (var unit in _party.Instances)
            {
                if (IsValid(unit))
                {
                    postProcess = PostProcess();
                    return true;
                }
            }

            postProcess = null;
            return false;
        }

        private bool IsValid(CharacterInstance unit)
        {
            if (!unit.HasAbility(_requiredAbility)) return false;
            // Any frag this turn disqualifies the unit; for example, 1 frag means no heal.
            if (_unitsData.FragsThisTurn(unit) > 0) return false;
            // The full-life check only applies when _dontActivateIfFullLife is set.
            if (_dontActivateIfFullLife && _healManager.IsFullLife(unit)) return false;
            return true;
        }

        private IEnumerator PostProcess()
        {
            foreach (var unit in _party.Instances)
            {
                // Rechecked here because earlier heals or other flow steps may have changed a
                // unit's state since the first check.
                if (IsValid(unit))
                    yield return _healManager.HealFeedback(unit, _restoredHPs.GetValue, _requiredAbility);
            }
        }
    }
}
