/*
 * Shows how much adrenaline and surge a unit would gain by following the previewed path. The view
 * listens to the preview path for its whole lifetime, from Awake to OnDestroy, so it updates even
 * while disabled. On each change it recomputes for Current.
 */
using System;
using Rentetor.ValleLia.TacticMap.Adrenaline;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class PathAdrenalineGainView : CharacterInstanceUiElement
    {
        [SerializeField] private ApplyAdrenaline _applyAdrenaline;
        [SerializeField] private PathContextReference _previewPath;
        [Space]
        [SerializeField] private AdrenalineFactory _adrenalineFactory;
        [Space]
        [SerializeField] private IntTarget _adrenalineTarget;
        [SerializeField] private IntTarget _surgeTarget;
        [SerializeField] private BoolTarget _showGain;
        
        private Action _onValueChangedAction;

        private Action OnValueChangedAction => _onValueChangedAction ??= OnValueChanged;
        
        private void Awake() => Register(true);
        private void OnDestroy() => Register(false);
        private void Register(bool toggle)
        {
            _previewPath.Listen(this, OnValueChangedAction, toggle);
        }

        protected override void SetUp(CharacterInstance unit)
        {
            // The gain is hidden and zeroed when the unit is null or dead, has no preview path, or
            // the path is bonus movement.
            if (unit.IsNull() || !unit.Alive || !_previewPath.SafeTryGetPath(unit, out var path) || path.IsBonusMovement)
            {
                _showGain.SafeSetValueIfChange(false);
                _adrenalineTarget.SafeSetValueIfChange(0);
                _surgeTarget.SafeSetValueIfChange(0);
                return;
            }
            
            // Adrenaline is computed from the path and read for the path's owner.
            int gain = _adrenalineFactory.Compute(path).GetAdrenaline(path.Owner);

            // Example: Bonus 1 and Momentum 2 give 3 before any target bonus is added.
            int surgeGain = path.Bonus + path.Momentum;
            if (path.Target is not null)
            {
                int current = _applyAdrenaline.GetSurge(unit);
                // Surge is read again while a SimulateUnitNodeScope for the unit and the path
                // target is open, and the difference is added. For example, a current surge of 3
                // and a preview of 5 add 2 more.
                using (SimulateUnitNodeScope.Pool(unit, path.Target))
                {
                    int preview = _applyAdrenaline.GetSurge(unit);
                    surgeGain += preview - current;
                }
            }

            // Zero or negative values in both gains hide the display, though the targets still
            // receive the values.
            bool showGain = gain > 0 || surgeGain > 0;
            _showGain.SafeSetValueIfChange(showGain);
            _adrenalineTarget.SafeSetValueIfChange(gain);
            _surgeTarget.SafeSetValueIfChange(surgeGain);
        }
        
        private void OnValueChanged() => SetUp(Current);
    }
}
