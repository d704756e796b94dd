/*
 * Drives a boolean target that is true while no delayed hit is selected, writing it only when the
 * value changes.
 */
using UnityEngine;
using Rentetor.Tools.ValueTarget;
using UnityEngine.Events;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    internal class DelayedHitIsNullView : DelayedHitUiElement
    {
        [SerializeField]
        private BoolTarget _isNull;

        protected override void SetUp(DelayedHit instance)
        {
            var isNull = instance == null;

            _isNull.SafeSetValueIfChange(isNull);
        }
    }
}
