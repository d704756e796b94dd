/*
 * Ordered queue of targets in which the head is the live target and the entries after it are
 * potential targets. Reading the head through GetTarget or HasTarget(out) moves each dead entry at
 * the front into a separate dead list, so these reads also change state.
 * HasTargetWithComputeDamage only scans. Both lists are created lazily, and Copy rebuilds them
 * from another queue.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    internal class TargetQueue
    {
        private List<Target> _queuedTargets;
        private List<Target> _deadTargets;

        private List<Target> QueuedTargets => _queuedTargets ??= new List<Target>(5);
        private List<Target> DeadTargets => _deadTargets ??= new List<Target>(5);

        internal void Add(Target target)
        {
            QueuedTargets.Add(target);
        }

        internal void Clear()
        {
            QueuedTargets.Clear();
            DeadTargets.Clear();
        }

        public void Remove(BossInstance boss)
        {
            // Walks backwards so RemoveAt does not skip the entry that shifts into the freed
            // index; only queued entries are removed, and dead ones stay.
            for (int i = QueuedTargets.Count - 1; i >= 0; i--)
            {
                if (QueuedTargets[i].Matches(boss))
                {
                    QueuedTargets.RemoveAt(i);
                }
            }
        }

        public void Remove(Target target)
        {
            for (int i = QueuedTargets.Count - 1; i >= 0; i--)
            {
                if (QueuedTargets[i].Matches(target))
                    QueuedTargets.RemoveAt(i);
            }
        }

        internal Target GetTarget()
        {
            // Example: queue [dead A, dead B, live C] moves A and B to the dead list in that order
            // and returns C. A queue holding only dead entries ends empty and returns
            // SafeGetWithDefault's fallback.
            while (!QueuedTargets.IsNullOrEmpty() && !QueuedTargets[0].IsAlive())
            {
                var dead = QueuedTargets.RemoveAtAndGet(0);
                DeadTargets.Add(dead);
            }

            return QueuedTargets.SafeGetWithDefault(0);
        }

        /// <summary>
        /// Scans the whole queue without removing anything and returns the first entry that
        /// survives its own pending Damage, which need not be the head.
        /// </summary>
        internal bool HasTargetWithComputeDamage(out Target target)
        {
            var list = QueuedTargets;
            int count = list.Count;

            for (int i = 0; i < count; i++)
            {
                target = list[i];
                if (target.IsAliveAfterDamage(target.Damage))
                    return true;
            }

            target = null;
            return false;
        }

        internal bool HasTarget(out Target target)
        {
            target = GetTarget();
            return target != null;
        }

        /// <summary>
        /// Starts at index 1 to skip the head, which callers report as the actual target; entries
        /// are added even if toFill already holds them.
        /// </summary>
        internal void FillPotentialTargets(List<Target> toFill)
        {
            for (int i = 1, count = QueuedTargets.Count; i < count; i++)
            {
                toFill.Add(QueuedTargets[i]);
            }
        }

        internal void FillDeadTargets(List<Target> toFill)
        {
            toFill.AddRangeNotNullNoDuplicate(DeadTargets);
        }

        internal void FillAll(List<Target> toFill)
        {
            toFill.AddRangeNotNullNoDuplicate(QueuedTargets);
            toFill.AddRangeNotNullNoDuplicate(DeadTargets);
        }

        internal bool HasTarget(Destructible destructible)
        {
            foreach (var target in QueuedTargets)
            {
                if (target.Matches(destructible))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Clears this queue first, then wraps each entry of original in a new Target, keeping the
        /// order and the split between queued and dead entries.
        /// </summary>
        internal void Copy(TargetQueue original)
        {
            Clear();

            foreach (var target in original.QueuedTargets)
            {
                QueuedTargets.Add(new Target(target));
            }

            foreach (var target in original.DeadTargets)
            {
                DeadTargets.Add(new Target(target));
            }
        }

        public override string ToString()
        {
            string returned = string.Empty;

            foreach (var target in QueuedTargets)
            {
                returned += target.ToString() + "\n";
            }

            return returned;
        }
    }
}
