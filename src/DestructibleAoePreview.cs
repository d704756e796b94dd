/*
 * Previews the area of effect of destructible props and land mines for the current target, with or
 * without a planned path. FetchAndDraw takes the first path from the path reference and drops it
 * unless it ends on Target. Inside a scope built from that path, TryFillAttacks gathers the
 * attacks. The damage preview receives them, and every node of their areas is painted with the
 * destructible AoE painter. With no path, the target's own destructible and its mines are shown.
 * With a path, only mine attacks that hit or are pivoted on Target are kept.
 */
using System.Collections.Generic;
using System.Linq;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal class DestructibleAoePreview : SubGraphPainter
    {
        #region Serialized Fields

        [SerializeField]
        private TacticMapFlowManager _flow;

        [SerializeField]
        private AttackDamagePreview _attackPreview;

        [SerializeField]
        private AoeView _aoeView;

        [SerializeField]
        private PathContextReference _pathReference;

        [SerializeField]
        private LandMinePathPostProcessor _landminesProcessor;

        #endregion

        #region Fetch Methods

        /// <summary>
        /// Reports a redraw need for every target, so the preview is rebuilt each time the painter
        /// is asked.
        /// </summary>
        protected override bool NeedsRedraw(Node target)
        {
            return true;
        }

        internal override void FetchAndDraw()
        {
            // Only runs while the context is idle or showing a path; any other context state
            // leaves nothing drawn.
            if (!Context.IsIdle && !Context.isPath)
            {
                return;
            }

            _pathReference.TryGetFirstPath(out PathContext path);

            if (path != null)
            {
                // Ignore the path beyond its end, this avoid flickering
                if (Target == null || Target != path.Target)
                {
                    path = null;
                }
            }

            // The attack list and the node set come from pools and are returned when their scopes
            // close, even on the early return below.
            using (PoolableList<AttackContext>.Pool(out List<AttackContext> attacks))
            {
                using (PoolableHashSet<Node>.Pool(out HashSet<Node> allNodes))
                {
                    using (SimulatePathScope.Pool(path))
                    {
                        if (!TryFillAttacks(path, attacks))
                        {
                            // Nothing to show
                            return;
                        }

                        _attackPreview.Preview(attacks);

                        // Draw the attack aoe
                        foreach (AttackContext attack in attacks)
                        {
                            // A hash set merges overlapping areas of several attacks, so each node
                            // is drawn once.
                            allNodes.AddRangeNotNull(attack.AoeContext.Nodes);
                        }

                        var painter = _aoeView.DestructibleAoePainter;

                        foreach (var node in allNodes)
                        {
                            Draw(node, painter);
                        }

                        // Runs only when attacks were found, after drawing.
                        attacks.FreeAndClear();
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when at least one attack was added. A destructible on Target is used only
        /// when there is no path, since a null path means the cursor is not at a path end.
        /// </summary>
        private bool TryFillAttacks(PathContext path, List<AttackContext> attacks)
        {
            // Handle destructible
            if (path == null && _flow.TacticMap.TryFindPropModule(Target, out Destructible destructible))
            {
                AttackContext context = destructible.GetAttack(_flow.TacticMap);
                attacks.AddNotNullNoDuplicate(context);
            }

            // Handle mines
            using (PoolableList<AttackContext>.Pool(out List<AttackContext> attacksToCheck))
            {
                if (path != null)
                {
                    _landminesProcessor.FillAttacks(path, attacksToCheck);
                }
                else
                {
                    // With no path, mine attacks for Target go straight into the result, so the
                    // filtering loop below only sees attacks built from a path.
                    _landminesProcessor.FillAttacks(_flow.TacticMap, Target, attacks);
                }

                foreach (var attack in attacksToCheck)
                {
                    // A path-based mine attack is kept if the context is a path and its area
                    // contains Target, or if it is pivoted on Target. Otherwise it is disposed,
                    // because it will not reach the caller.
                    if (Context.isPath && attack.AoeContext.Contains(Target))
                    {
                        attacks.AddNotNullNoDuplicate(attack);
                    }
                    else if (attack.Pivot == Target)
                    {
                        attacks.AddNotNullNoDuplicate(attack);
                    }
                    else
                    {
                        attack.Dispose();
                    }
                }
            }

            return !attacks.IsNullOrEmpty();
        }

        #endregion
    }
}
