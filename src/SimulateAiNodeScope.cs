/*
 * Temporarily places the AI agent on a hypothetical tile so checks can run as if it had moved,
 * then undoes that on Dispose. Pool records the agent's real node and swaps in the simulated one
 * both on the agent and in a node list of the context; Dispose writes both back and returns the
 * scope to the pool, so it belongs in a using block.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class SimulateAiNodeScope : IPoolable, IDisposable
    {
        private CharacterInstance Unit
        {
            get;
            set;
        }

        private Node OriginalPosition
        {
            get;
            set;
        }
        
        private System.Collections.Generic.List<Node> UnitTeamNodes
        {
            get;
            set;
        }
        
        private int Index
        {
            get;
            set;
        }

        /// <summary>
        /// The agent's current node is read for both the list lookup and OriginalPosition before
        /// SimulateNode changes it. If that node is not in the chosen list, Index is -1 and the
        /// list is left alone. With a null context or agent the scope does nothing and Dispose only
        /// frees it. Nested scopes must be disposed innermost first, since an inner one records the
        /// outer one's simulated node as its original.
        /// </summary>
        public static SimulateAiNodeScope Pool(AiExecutionContext context, Node simulatedPosition)
        {
            var scope = StaticPooler<SimulateAiNodeScope>.Get();
            if (context != null && context.agent.IsNotNull())
            {
                scope.UnitTeamNodes = context.mindControlled ? context.playerNodes : context.enemyNodes;
                scope.Index = scope.UnitTeamNodes.IndexOf(context.agent.CurrentNode);
                if (scope.Index >= 0)
                {
                    scope.UnitTeamNodes[scope.Index] = simulatedPosition;
                }
                scope.Unit = context.agent;
                scope.OriginalPosition = context.agent.CurrentNode;
                context.agent.SimulateNode(simulatedPosition);
            }
            return scope;
        }

        public void Prepare() { }

        /// <summary>
        /// Index is not cleared here, but Dispose only uses it while UnitTeamNodes is set, and this
        /// nulls that list.
        /// </summary>
        public void ResetElement()
        {
            Unit = null;
            OriginalPosition = null;
            UnitTeamNodes = null;
        }

        public void Dispose()
        {
            if (Unit.IsNotNull())
            {
                Unit.SimulateNode(OriginalPosition);
            }
            if (UnitTeamNodes != null && Index >= 0)
            {
                UnitTeamNodes[Index] = OriginalPosition;
            }
            StaticPooler.Free(this);
        }
    }
}
