/*
 * Opens climbing routes over creeper props for an agent that is on foot. For each creeper, the
 * edge it supplies is recorded, and a temporary connection with the configured weight is added
 * when that edge is blocked and no direct link exists. Compute then unblocks every recorded edge.
 * Without an active cache the list is rebuilt on every Compute call.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = nameof(ClimbOnCreeperComputer), menuName = "ValleLia/TacticMap/" + nameof(Path) + "/" + nameof(ClimbOnCreeperComputer))]
    public class ClimbOnCreeperComputer : GraphComputer
    {
        [SerializeField] 
        private float _weight = 1f;
        
        private List<Edge> _cache;

        /// <summary>
        /// Holds the creeper edges and the temporary connections created for them.
        /// </summary>
        private List<Edge> Cache => _cache ??= new List<Edge>(10);

        protected override void Compute(TacticMapGraph graph, CharacterInstance selectedAgent, Node target)
        {
            // With no cache, the list is rebuilt so that it matches the current graph and agent.
            if(!ComputedCache)
            {
                ClearCache();
                ComputeCache(graph, selectedAgent);
            }

            foreach (var edge in Cache)
            {
                // Both the creeper edges and their temporary connections are unblocked on each
                // call.
                edge.Block(false);
            }
        }
        
        protected override void ComputeCache(TacticMapGraph graph, CharacterInstance selectedAgent)
        {
            // Agents that are absent, in a vehicle or not on a node get no creeper routes.
            if (selectedAgent.IsNull() || selectedAgent.IsInVehicle() || selectedAgent.CurrentNode == null) return;
            using var _ = graph.PoolPropModules<Creeper>(out var creepers);
            if(creepers.IsNullOrEmpty()) return;
            
            var navGraph = graph.NavigationGraph;
            foreach (var creeper in creepers)
                ConnectCreeperNode(navGraph, creeper);
        }

        protected override void ClearCache()
        {
            Cache.Clear();
        }

        private void ConnectCreeperNode(DijkstraGraph graph, Creeper creeper)
        {
            if(!creeper.TryGetEdge(graph, out var edge)) return;
            edge.GetNodes(true, out var source, out var target);
            // The creeper edge is recorded even when no temporary link is needed, so Compute still
            // unblocks it. The duplicate check keeps repeated cache builds from adding it twice.
            Cache.AddNotNullNoDuplicate(edge);
            // A temporary link is made only for a blocked, active edge that has no existing
            // source-to-target connection and both of whose nodes are free.
            if(!edge.Blocked || edge.Deactivated || 
               source.TryGetConnexion(target, false, out _) || 
               source.Blocked || target.Blocked) return;
            var tempEdge = source.TempConnect(target, _weight);
            Cache.AddNotNullNoDuplicate(tempEdge);
        }
    }
}
