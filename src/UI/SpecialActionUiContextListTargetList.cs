/*
 * Fans one list of special action contexts out to several other list targets.
 */
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.PropertyDriver;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextListTargetList")]
    internal class SpecialActionUiContextListTargetList : SpecialActionUiContextListTarget
    {
        [SerializeField] private List<SpecialActionUiContextListTarget> _targets;

        protected override void UpdateTarget(List<SpecialActionUiContext> value)
        {
            if (_targets.IsNullOrEmpty())
                return;

            foreach (var target in _targets)
            {
                // Null entries in the list are skipped.
                target.Safe()?.SetItems(value);
            }
        }

        /// <summary>
        /// Besides the base entries, marks each listed target's value reference field as driven,
        /// because this component supplies that target's list.
        /// </summary>
        public override void FillDrivenProperty(HashSet<SDrivenProperty> tracked)
        {
            base.FillDrivenProperty(tracked);
            if (_targets.IsNullOrEmpty())
                return;

            foreach (var target in _targets) 
            {
                tracked.Add((target, nameof(_valueRef)));
            }
        }
    }
}
