/*
 * Annotates a computed node path with jumps, climbs and drops by walking each consecutive pair of
 * nodes. A downward step is first offered to ComputeJump, which may land several nodes ahead in
 * the same direction and records the jump plus any height still lost. The main loop then skips the
 * jumped nodes. Steps that are not jumps go to ComputeClimbOrDrop. Results are written into the
 * shared PathContext through its AddJump, AddClimb and AddDrop calls.
 */
using Rentetor.ValleLia.Abilities;
using Rentetor.ValleLia.Characteristics;
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = "JumpPathComputer", menuName = "ValleLia/TacticMap/Path/JumpPathComputer")]
    public class JumpPathComputer : PathComputer
    {
        /// <summary>
        /// Characteristic whose value, negated, is the deepest fall allowed when landing a jump.
        /// </summary>
        [SerializeField]
        Characteristic _verticalClimb;
        /// <summary>
        /// Characteristic giving how many nodes a single jump may pass over.
        /// </summary>
        [SerializeField]
        Characteristic _maxJumpOver;

        protected override void Compute(PathContext context)
        {
            NodePath path = context.path;
            // A path needs at least one step to yield any jump, climb or drop.
            if (path.Nodes.SafeCount() < 2)
                return;

            // Pooled lists of the graph's SewerDrain modules and their nodes, released when the
            // using blocks end.
            using(context.Graph.PoolPropModules(out List<SewerDrain> list))
            using (list.PoolNodes(out List<Node> sewerDrains))
            {
                // With no owner the limits fall back to a fall of at most 2 and a jump over one
                // node; the climb value is negated so it compares directly with downward deltas.
                int maxJumpDelta = -context.Owner?.GetCharacteristicValue(_verticalClimb) ?? -2;
                int maxJumpOver = context.Owner?.GetCharacteristicValue(_maxJumpOver) ?? 1;

                for (int i = 0, count = path.Nodes.Count; i < count - 1; i++)
                {
                    Node current = path.Nodes[i];
                    Node next = path.Nodes[i + 1];
                    // Steps between two sewer drain nodes get no jump, climb or drop.
                    if (sewerDrains.Contains(current) && sewerDrains.Contains(next))
                        continue;

                    int delta = current.ElevationDeltaTo(next);

                    int jumpOver = ComputeJump(context, maxJumpOver, maxJumpDelta, i, delta);
                    if(jumpOver >= 0)
                    {
                        // Skips the jumped nodes so the loop's increment resumes at the landing
                        // node; with selected 1 from i 0 the jump covers 0 to 2 and the next step
                        // starts at 2.
                        i += jumpOver;
                        continue;
                    }

                    ComputeClimbOrDrop(context, i, delta);
                }
            }
        }

        /// <summary>
        /// Returns how many nodes were jumped over, or -1 when the step is not a downward jump and
        /// should be handled as a plain climb or drop.
        /// </summary>
        int ComputeJump(PathContext context, int maxJumpOver, int maxJumpDelta, int i, int delta)
        {
            NodePath pathResult = context.path;
            if (delta < 0)
            {
                // For non-enemy owners a leaf carpet counts as a landing whatever its depth.
                bool blockLowCarpetFall = context.Owner.IsEnemy() is false;
                List<Node> base_ = pathResult.Nodes;
                Node origin = base_[i];
                int selected = -1;
                int lastDelta = 0;
                int imax = base_.Count;

                Node nodePlusMax = base_[i + 1];
                // A leaf carpet right below gives a zero-length jump as the first candidate.
                if (blockLowCarpetFall && TryGetLeafCarpet(nodePlusMax, context))
                {
                    selected = 0;
                    lastDelta = nodePlusMax.ElevationDeltaFrom(origin); // this will guarantee jumping onto the carpet
                }

                // Each candidate passes over s nodes and lands on the next one, which must lie
                // within the path.
                for (int s = 1; s <= maxJumpOver && i + s < (imax - 1); s++)
                {
                    Node jumped_over = base_[i + s];
                    Node node_plus_max = base_[i + s + 1];
                    EDirection dir1 = origin.DirectionToNotAligned(jumped_over);
                    EDirection dir2 = jumped_over.DirectionToNotAligned(node_plus_max);
                    // Every step of the jump must keep the same direction.
                    if (dir1 != dir2)
                        break;

                    int jumpedDelta = node_plus_max.ElevationDeltaFrom(origin);
                    if (jumpedDelta > 0) // we're climbing up
                        break; // jump over is not possible.

                    // A leaf carpet lifts the fall limit; otherwise the landing may be at most
                    // maxJumpDelta below the origin.
                    int maxDeltaRequiredToLand = blockLowCarpetFall && TryGetLeafCarpet(node_plus_max, context) ? int.MinValue : maxJumpDelta;

                    // We check if we fall
                    if (jumpedDelta < maxDeltaRequiredToLand)
                        continue; // jump over is not possible

                    // Prefers the highest landing, with ties going to the farther one; a level
                    // landing cannot be beaten, so the search stops. Example with maxJumpDelta -2:
                    // origin at 2, next at 0, then 1 gives jumpedDelta -1, so node 2 is chosen
                    // with a drop of 1.
                    if (selected < 0 || lastDelta <= jumpedDelta)
                    {
                        selected = s;
                        lastDelta = jumpedDelta;
                        if (lastDelta == 0)
                            break;
                    }
                }

                if (selected >= 0)
                {
                    // The jump from i to the landing gains a bonus equal to the nodes passed over.
                    AddJump(context, i, i + selected + 1);

                    // Height still lost at landing is recorded as a drop as well.
                    if (lastDelta < 0)
                        AddDrop(context, i, i + selected + 1, -lastDelta);

                    return selected;
                }
            }
            return -1;
        }

        bool TryGetLeafCarpet(Node node, PathContext context)
        {
            return context.Graph.TryFindPropModule(node, out LeafCarpet _);
        }

        void ComputeClimbOrDrop(PathContext context, int i, int delta)
        {
            if (delta > 0)
            {
                AddClimb(context, i, i+1, delta);
            }
            else if (delta < 0)
            {
                AddDrop(context, i, i + 1, -delta);
            }
        }

        void AddJump(PathContext context, int from, int to)
        {
            // Counts the nodes strictly between the ends, so 0 to 3 gives 2.
            int distance = to - from - 1;
            AddJump(context, from, to, distance);
        }

        void AddJump(PathContext context, int from, int to, int bonus)
        {
            // Owners in a vehicle get jumps with no bonus.
            if (context.Owner.IsInVehicle())
                bonus = 0;

            context.AddJump(from, to, bonus);
        }

        void AddClimb(PathContext context, int from, int to, int climb)
        {
            context.AddClimb(from, to, climb);
        }

        void AddDrop(PathContext context, int from, int to, int drop)
        {
            context.AddDrop(from, to, drop);
        }
    }
}
