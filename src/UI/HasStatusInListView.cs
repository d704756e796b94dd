/*
 * Sets a flag when a living character carries any status from a configured list. A null unit, a
 * dead unit or a missing list gives false.
 */
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.Tools.ValueTarget;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class HasStatusInListView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private BoolTarget _hasStatusInList;
        [SerializeField] private StatusList _validStatuses;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance unit)
        {
            if (unit.IsNull()
                || unit.Alive == false
                || _validStatuses.IsNull())
            {
                _hasStatusInList.SafeSetValueIfChange(false);
                return;
            }

            // PoolStatuses gives a list scoped to the using block; the flag is set from
            // ContainsAny against the configured list before that list is released.
            using(unit.PoolStatuses(out List<Status> list))
            {
                bool isInList = _validStatuses.GetValue.ContainsAny(list);
                _hasStatusInList.SafeSetValueIfChange(isInList);
            }
        }
        #endregion
    }
    // ************************************
}
