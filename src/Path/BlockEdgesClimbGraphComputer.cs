/*
 * Blocks graph edges whose elevation difference is too large for the selected agent's vertical
 * climb value. In cached mode, ComputeCache records every such edge once. Compute then re-blocks
 * that list, and ClearCache unblocks it. Agents with the bounce status are exempt unless they are
 * in a vehicle.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(BlockEdgesClimbGraphComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(BlockEdgesClimbGraphComputer))]
    public class BlockEdgesClimbGraphComputer : GraphComputer
    {
        [SerializeField] 
        private Characteristic _verticalClimb;
        [SerializeField]
        private Status _bounce;
        
        private List<Edge> _cache;

        /// <summary>
        /// Sized for large maps: one entry per blocked edge.
        /// </summary>
        private List<Edge> Cache => _cache ??= new List<Edge>(10000);

        public override void Clear()
        {
            _cache?.Clear();
        }

        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            // A bouncing agent outside a vehicle gets no climb blocking at all.
            if (selectedAgent.HasStatus(_bounce) && !selectedAgent.IsInVehicle()) return;
            
            if (ComputedCache)
            {
                // The cached edges are blocked again on every call.
                foreach (var edge in Cache) edge.Block(true);
                return;
            }

            var claimChar = selectedAgent.GetCharacteristicValue(_verticalClimb);
            foreach (var edge in graph.Edges)
            {
                // Edges that are already blocked are skipped and are not recorded, so ClearCache
                // never unblocks them.
                if (edge.Blocked) continue;
                if (Block(edge, claimChar)) edge.Block(true);
            }
        }

        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            var maxClimb = selectedAgent.GetCharacteristicValue(_verticalClimb);
            foreach (var edge in graph.Edges) 
                if (Block(edge, maxClimb)) 
                    Cache.Add(edge);
        }

        protected override void ClearCache()
        {
            // Unblocking must happen before the list is emptied, or these edges would stay blocked
            // with no record of them.
            foreach (var edge in Cache) edge.Block(false);
            Cache.Clear();
        }

        private bool Block(Edge edge, int maxClimb)
        {
            var a = edge.GetTo(true);
            var b = edge.GetFrom(true);
            if(a == null || b == null) return false;
            // The absolute value makes steps up and steps down count the same: with maxClimb 2, a
            // delta of -3 gives 3 > 2 and the edge is blocked, while a delta of 2 is allowed.
            return Mathf.Abs(a.ElevationDeltaFrom(b)) > maxClimb;
        }
    }
}
