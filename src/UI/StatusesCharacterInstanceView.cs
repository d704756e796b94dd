/*
 * Mirrors a unit's full status set into a list and an optional list controller. It also raises a
 * flag when the unit has at least one status.
 */
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class StatusesCharacterInstanceView : CharacterInstanceUiElement
    {
        [SerializeField] private StatusList _list;
        [SerializeField] private StatusListController _controller;
        [SerializeField] private BoolTarget _hasAnyStatus;
        
        protected override void SetUp(CharacterInstance instance)
        {
            if (instance.IsNull())
            {
                _list.Clear();
                _hasAnyStatus.SafeSetValueIfChange(false);
                // After the clear, the controller is given the emptied list so that it drops its
                // items too.
                _controller.Safe()?.OverrideItems(_list.GetValue);
                return;
            }
        
            // The statuses come in a pooled list that is released when the block ends, so it is
            // used only inside the block.
            using (instance.Statuses.AllStatuses.Pool(out var allStatuses))
            {
                _list.SafeSynchronize(allStatuses);
                _hasAnyStatus.SafeSetValueIfChange(!allStatuses.IsNullOrEmpty());
                _controller.Safe()?.OverrideItems(allStatuses);
            }
        }
    }
}
