/*
 * Stretches a bar over the part of a vehicle's armor that the heal manager's pending repair would
 * restore, and sets a bool target saying whether any repair applies.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class ArmorbarRepairView : VehicleInstanceUiElement
    {
        [SerializeField] private RectTransform _ratioBar;
        [SerializeField] private Heal.HealManager _heal;
        [SerializeField] private BoolTarget _isRepairing;
        
        protected override void SetUp(VehicleInstance instance)
        {
            var result = TryGetRepair(instance, out var repairAmount);
            
            _isRepairing.SafeSetValue(result);
            
            // With no repair, the bar's anchors keep their last values and only the bool target
            // changes.
            if (!result)
                return;

            var maxArmor = instance.MaxArmor;
            var currentRatio = instance.CurrentArmor / (float)maxArmor;
            var repairRatio = repairAmount / (float)maxArmor;

            // Example: 30 of 100 armor and a repair of 50 give anchors from 0.3 to 0.8; a repair
            // of 90 would reach 1.2 and is clamped to 1.
            var endOfBar = Mathf.Clamp01(currentRatio + repairRatio);
            
            _ratioBar.anchorMin = new Vector2(currentRatio, 0);
            _ratioBar.anchorMax = new Vector2(endOfBar, 1f);
        }

        private bool TryGetRepair(VehicleInstance instance, out int repairAmount)
        {
            if (instance == null)
            {
                repairAmount = 0;
                return false;
            }
            return _heal.TryGetRepair(instance, out repairAmount);
        }
    }
}
