/*
 * Shows a unit's power as a row of pooled pips, one per point of maximum power, when the unit has
 * the configured ability.
 */
using System;
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class PowerView : CharacterInstanceUiElement
    {
        [Serializable] class Pooler : BehaviourPooler<BoolTarget> { public Pooler(int initialCount) : base(initialCount){} }
        
        [SerializeField] private Ability _power;
        [Space]
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        [Space]
        [SerializeField] private BoolTarget _hasPower;
        [SerializeField] private Pooler _pooler;

        protected override void SetUp(CharacterInstance instance)
        {
            // A null unit, or one without the power ability, hides the display and releases every
            // pip.
            if (instance.IsNull() || !instance.HasAbility(_power))
            {
                _hasPower.SafeSetValue(false);
                _pooler.FreeAll();
                return;
            }
            
            int power = _applyAdrenaline.GetPower(instance);
            int maxPower = _applyAdrenaline.MaxPower(instance);
            
            _hasPower.SafeSetValue(true);
            // All pips are freed first, so each call rebuilds the row from scratch.
            _pooler.FreeAll();
            for (int i = 0; i < maxPower; i++)
            {
                // Pip i is filled when power reaches i + 1. For example, power 2 with maximum 4
                // gives filled, filled, empty, empty. A maximum of 0 or less creates no pips.
                bool owned = power >= i + 1;
                BoolTarget pip = _pooler.Get();
                pip.SetValue(owned);
            }
        }
    }
}
