/*
 * Links every usable sewer drain to every other with temporary edges of one fixed weight, so an
 * agent can travel between any two drains. Drains whose origin node is not free are dropped,
 * except the one the agent stands on. The pool methods return the pool that owns the filtered
 * list, and the caller must dispose it to release the list. Edges are only built when the cache is
 * not yet computed.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(SewerDrainsComputer), menuName = "ValleLia/TacticMap/Path/SewerDrainsComputer")]
    class SewerDrainsComputer : GraphComputer
    {
        [SerializeField] private float _weight = 1;
        
        /// <summary>
        /// Do not use outside of the temporary list composition phase
        /// </summary>
        public PoolableList<SewerDrain> PoolValidSewers(TacticMapGraph graph, Node agentNode, out List<SewerDrain> sewers)
        {
            var pool = graph.PoolPropModules(out sewers);
            // The loop runs backwards so that RemoveAt does not shift unvisited entries and skip
            // them.
            for (int i = sewers.Count - 1; i >= 0; i--)
            {
                Node origin = sewers[i].Origin;
                // An occupied drain is kept only when the agent itself occupies it, so the agent
                // can leave through it.
                if (!graph.IsNodeFree(origin) && origin != agentNode)
                {
                    sewers.RemoveAt(i);
                }
            }
            return pool;
        }

        public PoolableList<SewerDrain> PoolValidSewersInRange(TacticMapGraph graph, Node agentNode, UnitRange range, out List<SewerDrain> sewers)
        {
            // The range filter runs on the list that was already freed of occupied drains.
            var pool = PoolValidSewers(graph, agentNode, out sewers);
            for (int i = sewers.Count - 1; i >= 0; i--)
            {
                Node origin = sewers[i].Origin;
                if (!range.moveNodes.Contains(origin))
                {
                    sewers.RemoveAt(i);
                }
            }
            return pool;
        }

        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            if (!ComputedCache)
            {
                ComputeCache(graph, selectedAgent);
            }
        }
        
        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            // A null agent, an agent in a vehicle or an agent with no current node gets no drain
            // edges.
            if (selectedAgent.IsNull() || selectedAgent.IsInVehicle() || selectedAgent.CurrentNode is null)
            {
                return;
            }

            using var poolSewers = PoolValidSewers(graph, selectedAgent.CurrentNode, out var sewers);
            ConnectSewers(sewers);
        }

        private void ConnectSewers(List<SewerDrain> sewers)
        {
            foreach (SewerDrain sewer in sewers)
            {
                foreach (SewerDrain neighbour in sewers)
                {
                    if (sewer == neighbour) continue;
                    // Each ordered pair is visited, so edges exist in both directions, and 3
                    // drains yield 6 edges.
                    sewer.Origin.TempConnect(neighbour.Origin, _weight);
                }
            }
        }
    }
}
