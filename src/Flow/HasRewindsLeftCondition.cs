/*
 * FSM condition that passes while the tracked unit data reports rewind uses left. A missing asset
 * makes it fail, and the out value from HasUsesLeft is discarded.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(HasRewindsLeftCondition), menuName = "ValleLia/TacticMap/Flow/" + nameof(HasRewindsLeftCondition))]
    class HasRewindsLeftCondition : FsmCondition
    {
        [SerializeField] UnitsTrackedData _trackedData;

        public override bool IsValid()
        {
            if(_trackedData.IsNull())
                return false;

            return _trackedData.HasUsesLeft(out _);
        }
    }
}
