/*
 * Marks tiles next to vehicles the selected character can use. Nothing is drawn while any listed
 * invalid state is true, when no character is selected, or when the graph is missing. For each
 * vehicle that passes IsValid, the direct neighbours of its node on the same level are collected,
 * then all drawn with one sprite.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [AddComponentMenu("ValleLia/TacticMap/View/" + nameof(VehicleInteractionView))]
    internal class VehicleInteractionView : SubGraphPainter
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private CharacterInstanceReference _selected;
        [SerializeField] private List<BoolTarget> _invalidStates;
        [SerializeField] private BoolTarget _exitState;
        
        protected override bool NeedsRedraw(Node target) => true;

        internal override void FetchAndDraw()
        {
            foreach (BoolTarget invalidate in _invalidStates)
                if (invalidate.SafeGetValue(false))
                    return;
            
            TacticMapGraph graph = _flow?.TilemapGraph?.Graph;
            if (!_selected.HasValue || graph == null) return;
            
            using (PoolableList<Node>.Pool(out List<Node> neighbours))
            using (PoolableList<VehicleInstance>.Pool(out List<VehicleInstance> vehicles))
            {
                graph.FillVehicles(vehicles);
                foreach (VehicleInstance vehicle in vehicles)
                    if (IsValid(vehicle))
                    {
                        Node node = vehicle.CurrentNode;
                        using (graph.PoolNeighbours(node, out List<Node> directNeighbours))
                        {
                            foreach (Node neighbour in directNeighbours)
                                if (neighbour.z == node.z)
                                    neighbours.Add(neighbour);
                        }
                    }
                
                foreach (Node neighbour in neighbours)
                    Draw(neighbour, _sprite, false, false);
            }
        }

        private bool IsValid(VehicleInstance vehicle)
        {
            // A free vehicle always qualifies and one held by another character never does; the
            // selected character's own vehicle qualifies only while _exitState reads true, with
            // false passed to SafeGetValue as the fallback.
            if (!vehicle.Occupied) return true;
            if (vehicle.Occupant != _selected.Object) return false;
            
            return _exitState.SafeGetValue(false);
        }
    }
}
