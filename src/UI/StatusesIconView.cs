/*
 * Shows one sprite icon for each status of a living unit, optionally filtered by a set of status
 * lists. A pooled status list is filled and filtered. The pooler then sizes the _list icon list to
 * that count, and each icon gets its sprite from the table.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.TacticMap.Statuses;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class StatusesIconView : CharacterInstanceUiElement
    {
        [Serializable]
        class IconPooler : BehaviourPooler<SpriteTarget>
        {
            public IconPooler(int initialCount) : base(initialCount) { }
        }

        [SerializeField] private StatusSpriteTable _spritesTable;
        [Space]
        [SerializeField] private IconPooler _pooler;
        [SerializeField] private List<StatusList> _validStatuses;

        protected override void SetUp(CharacterInstance unit)
        {
            using (PoolStatusesToDisplay(unit, out var statuses))
            {
                int count = statuses.Count;
                // Brings _list to count icons, so _list[i] in the loop below is in range.
                _pooler.FreeOrGetCount(_list, count);
                for (int i = 0; i < count; i++)
                {
                    var status = statuses[i];
                    SpriteTarget target = _list[i];
                    // When a status has no sprite in the table, its icon keeps the sprite it
                    // already had.
                    if (_spritesTable.TryGetValue(status, out Sprite sprite))
                    {
                        target.SetValue(sprite);
                    }
                }
            }
        }
        
        [SerializeField] private List<SpriteTarget> _list = new();
        
        private PoolableList<Status> PoolStatusesToDisplay(CharacterInstance unit, out List<Status> statuses)
        {
            // The returned handle owns the pooled list, and the caller must dispose it, as SetUp
            // does with using.
            var pool = PoolableList<Status>.Pool(out statuses);
            if (unit.IsNotNull() && unit.Alive)
            {
                unit.FillStatuses(statuses);
            }
            
            // Iterates backwards so that RemoveAt does not shift entries that are still to be
            // checked.
            for (int i = statuses.Count - 1; i >= 0; i--)
            {
                if (!IsValid(statuses[i])) statuses.RemoveAt(i);
            }
            
            return pool;
        }

        private bool IsValid(Status status)
        {
            // A null or empty filter accepts every status. Otherwise a status must belong to at
            // least one non-null list.
            if (_validStatuses.IsNullOrEmpty()) return true;
            foreach (StatusList list in _validStatuses)
            {
                if (list.IsNotNull() && list.Contains(status)) return true;
            }
            return false;
        }
    }
}
