/*
 * Hands consecutive slices of the incoming list to a series of targets, each asking for its own
 * count. Everything after the last slice goes to the remaining target.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextListTargetSplit")]
    public class SpecialActionUiContextListTargetSplit : SpecialActionUiContextListTarget
    {
        [SerializeField] private List<SCountTarget> _split;

        [SerializeField] private SpecialActionUiContextListTarget _remaining;

        protected override void UpdateTarget(List<SpecialActionUiContext> value)
        {
            var count = value.SafeCount();

            var start = 0;
            foreach (var splitter in _split)
            {
                // start grows by the number each slice reports as added. For example, 7 items with
                // counts 2 and 3 give slices starting at 0 and 2, and the rest is asked for from
                // index 5.
                start += Split(value, count, start, splitter.count, splitter.target.Safe());
            }

            Split(value, count, start, count, _remaining);
        }

        private static int Split(List<SpecialActionUiContext> value, int count, int start, int splitCount, SpecialActionUiContextListTarget splitTarget)
        {
            // A target past the end of the list, or with a count of zero or less, is cleared, so
            // it never keeps old items.
            if (start >= count || splitCount <= 0)
            {
                splitTarget?.ClearItems();
                return 0;
            }

            using (PoolableList<SpecialActionUiContext>.Pool(out var split))
            {
                var result = split.AddRange(value, start, splitCount);
                splitTarget?.SetItems(split);
                return result;
            }
        }
        
        [Serializable] private struct SCountTarget
        {
            public int count;
            public SpecialActionUiContextListTarget target;
        }
    }
}
