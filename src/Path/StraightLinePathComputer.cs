using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = "StraightLinePathComputer", menuName = "ValleLia/TacticMap/Path/StraightLinePathComputer")]
    public class StraightLinePathComputer : PathComputer
    {
        /// <summary>
        /// Splits the path into back-to-back segments, each ending where the next one starts.
        /// </summary>
        protected override void Compute(PathContext context)
        {
            List<Node> nodePath = context.path.Nodes;
            if (nodePath.SafeCount() < 2)
                return;

            int start = 0;

            // The failsafe caps the loop at 1001 segments in case LineEnd ever returns the start
            // index.
            for(int failsafe=0,count = nodePath.Count-1; start<count && failsafe<=1000; failsafe++)
            {
                int end = LineEnd(start, nodePath, out EDirection dir );
                AddStraightLine(context,start,end,dir);
                start = end;
            }
        }

        static void AddStraightLine(PathContext context, int startIndex, int endIndex, EDirection direction)
        {
            // Empty segments are not added.
            if (startIndex == endIndex)
                return;

            context.AddLine(startIndex, endIndex, direction);
        }

        int LineEnd(int start, List<Node> path, out EDirection direction)
        {
            // The direction of the first step sets the direction for the whole segment.
            direction = path[start].DirectionToNotAligned(path[start + 1]);
            for (int currentNode = start; currentNode < path.Count - 1; currentNode++)
            {
                Node node = path[currentNode];
                Node nextNode = path[currentNode + 1];

                // The movement between 2 nodes can span for more than 1 tile.
                // for instance it will move by 2 tiles on one side if the passenger is in a vehicle on top of a huge rock.
                // We want to end the straight line where this operations start.

                if (node.Distance(nextNode) > 1)
                {
                    // Then there is a chance we've busted the intended straight line.
                    if (currentNode == start)
                    {
                        //We Check this because we want to suggest a larger movement when it's the first movement action necessary
                        if (path.TryGet(currentNode + 2, out Node nextNextNode))
                        {
                            direction = nextNode.DirectionToNotAligned(nextNextNode);
                        }
                        // A long first step becomes its own segment so the next segment can start
                        // after it, and it takes the direction of the step that follows.
                        return currentNode + 1;
                    }
                    // A long step later on ends the segment just before it.
                    return currentNode;
                }

                EDirection fromNextToNode = nextNode.DirectionFromNotAligned(node);
                if (fromNextToNode != direction)
                {
                    return currentNode;
                }
            }
            return path.Count - 1;
        }

    }
}
