/*
 * Tracks a combo counter for units that have the required ability. TryAddFragCombo is called with
 * an attack and its frag count, and adds the frag and sync bonuses. At turn end, PostProcess(out)
 * checks whether any party unit qualifies. If one does, the coroutine consumes a fixed amount from
 * each qualifying unit and then resets the per-turn combo-won counters. Gains and spending both go
 * through one helper, which updates the tracked data and shows the signed amount.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.FSM;
using Values;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = "ComboFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ComboFlowPostProcessor")]
    class ComboFlowPostProcessor : FlowPostProcessor
    {
        // Data
        [SerializeField] private string _feedback = "[AMOUNT] Combo";

        //Refs
        [SerializeField] private CharacterParty _party;
        [SerializeField] private Ability _requiredAbility;

        [Header("End Turn Consumption"), SerializeField]
        private IntValueRef _consumedCombo;

        [SerializeField] private bool _dontActivateIfNoCombo;
        [SerializeField] private UnitsTrackedData _unitsData;

        [Header("Frag Bonus"), SerializeField]
        private IntValueRef _fragWonCombo;
        
        [Header("Sync Bonus"), SerializeField]
        private IntValueRef _syncWonCombo;

        public IEnumerator TryAddFragCombo(AttackContext attack, int frags, CharacterInstance unit)
        {
            if (unit.IsNull() || unit.HasAbility(_requiredAbility).IsFalse())
            {
                yield break;
            }

            // The gain scales with kills. With a frag bonus of 2 and 3 frags the gain is 6; a
            // complementary attack with a sync bonus of 1 raises it to 7.
            var gain = _fragWonCombo.GetValue * frags;
            if (attack.IsComplementaryAttack && _syncWonCombo.GetValue > 0)
            {
                gain += _syncWonCombo.GetValue;
            }
            // A gain of zero, for example no frags and no sync bonus, changes nothing and shows no
            // feedback.
            if (gain > 0)
            {
                yield return PostProcess(gain, unit, consume: false);
            }
        }

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            foreach (var unit in _party.Instances)
            {
                // This stops at the first qualifying unit. The coroutine re-checks every unit
                // itself when it runs.
                if (IsValid(unit))
                {
                    postProcess = PostProcess();
                    return true;
                }
            }

            // When no unit qualifies the per turn counters are reset here; when the coroutine runs,
            // it resets them once done.
            _unitsData.ResetComboWonThisTurn();
            
            postProcess = null;
            return false;
        }

        private bool IsValid(CharacterInstance unit)
        {
            // A unit that won combo this turn is skipped, so gaining combo during a turn spares it
            // from the end-of-turn consumption.
            if (unit.HasAbility(_requiredAbility).IsFalse() ||
                _unitsData.GetComboWonThisTurn(unit) > 0)
            {
                return false;
            }

            // With _dontActivateIfNoCombo set, units at zero combo or below are also skipped.
            if (_dontActivateIfNoCombo && _unitsData.CurrentCombo(unit) <= 0)
            {
                return false;
            }

            return true;
        }

        private IEnumerator PostProcess()
        {
            foreach (var unit in _party.Instances)
            {
                if (IsValid(unit))
                {
                    var gain = _consumedCombo.GetValue;
                    yield return PostProcess(gain, unit, consume: true);
                }
            }

            // The reset happens after the loop, so IsValid saw this turn's gains for every unit
            // before they were cleared.
            _unitsData.ResetComboWonThisTurn();
        }
        
        private IEnumerator PostProcess(int gain, CharacterInstance unit, bool consume)
        {
            string amount;
            if (consume)
            {
                _unitsData.ConsumeCombo(unit, gain);
                // The sign is flipped only for display, after consuming. Consuming 2 shows "-2",
                // while adding 2 shows "+2".
                gain = -gain;
                amount = gain.ToCulture();
            }
            else
            {
                _unitsData.AddCombo(unit, gain);
                amount = "+" + gain.ToCulture();
            }
            
            var feedback = _feedback.Replace("[AMOUNT]", amount);
            
            yield return CharacterFeedback.FeedbackAbility(feedback, unit, _requiredAbility);
        }
    }
}
