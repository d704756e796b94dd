/*
 * Sends the filtered statuses of a unit to a list controller. Statuses are read only for a living
 * unit that stands on a node. If filter lists are set, a status must appear in one of them.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class StatusesView : CharacterInstanceUiElement
    {
        [SerializeField] private StatusListController _controller;
        [Space]
        [SerializeField] private List<StatusList> _validStatuses;
        protected override void SetUp(CharacterInstance unit)
        {
            using (PoolStatusesToDisplay(unit, out var statuses))
            {
                _controller.OverrideItems(statuses);
            }
        }

        private PoolableList<Status> PoolStatusesToDisplay(CharacterInstance unit, out List<Status> statuses)
        {
            var pool = PoolableList<Status>.Pool(out statuses);
            // Unlike the icon view, this also needs CurrentNode, so a unit not on a node shows no
            // statuses.
            if (unit.IsNotNull() && unit.Alive && unit.CurrentNode is not null)
            {
                unit.FillStatuses(statuses);
            }
            
            // Removes entries back to front so that the indices still to be visited stay valid.
            for (int i = statuses.Count - 1; i >= 0; i--)
            {
                if (!IsValid(statuses[i])) statuses.RemoveAt(i);
            }
            
            return pool;
        }

        private bool IsValid(Status status)
        {
            // With no filter configured, every status passes.
            if (_validStatuses.IsNullOrEmpty()) return true;
            foreach (StatusList list in _validStatuses)
            {
                if (list.IsNotNull() && list.Contains(status)) return true;
            }
            return false;
        }
    }
}
