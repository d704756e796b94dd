/*
 * Draws sprite frontiers for every revealed room along exits that have an exit timer but no exit
 * zone. A redraw happens only when the turn counter changes or the revealed rooms differ from the
 * cached copy. FetchAndDraw refreshes both values after drawing, so later calls are skipped until
 * one of them changes. The sprite range's neighbor rules choose the sprites for each frontier
 * node. Each elevation gets its own material, taken from earlier copies before any new copy is
 * made.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    internal class NextRoomPreviewView : SubGraphPainter
    {
        //  FIELDS  //
        private int _turnOfLastDraw = -1;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private NodeReference _selectedNode;

        [SerializeField] private Material _material;
        [SerializeField] private SpriteRangeValue _spriteRangeValue;
        [SerializeField] private BoolValueRef _drawFromTheSourceRoom;
        [SerializeField] private BoolValueRef _ignoreElevation;
        /// <summary>
        /// Every material copy that GetMaterial creates, kept across draws so it can be handed out
        /// again instead of being copied anew.
        /// </summary>
        private List<Material> _materials;
        private PoolableList<TacticMapRoom> _revealedRoomsCache;
        
        private static readonly int ElevationPropertyId = Shader.PropertyToID("_areaElevation");
        private static EDirection[] AllDirections => TilemapGraphComputer.AllDirections;
        private List<Material> Materials => _materials ??= new List<Material>();

        private PoolableList<TacticMapRoom> RevealedRoomsCache =>
            _revealedRoomsCache ??= PoolableList<TacticMapRoom>.Pool();
        
        //  METHODS  //
        private void OnDestroy()
        {
            _revealedRoomsCache?.Free();
        }

        protected override bool NeedsRedraw(Node target)
        {
            // Example: after a draw in turn 3 with rooms A and B revealed, a later call in turn 3
            // with the same rooms skips the redraw, while turn 4 or a newly revealed room C
            // triggers one.
            return _flow.Turns != _turnOfLastDraw || _revealedRoomsCache == null ||
                   _revealedRoomsCache.List.Identical(_flow.TilemapGraph.RevealedRooms) == false;
        }

        protected override void OnClear()
        {
            // Resetting the turn to -1 makes the next NeedsRedraw report a change until
            // FetchAndDraw records the current turn again.
            _turnOfLastDraw = -1;
            _revealedRoomsCache?.List?.Clear();
        }

        internal override void FetchAndDraw()
        {
            base.FetchAndDraw();
            
            TilemapGraph tilemapGraph = _flow?.TilemapGraph;
            TacticMapGraph tacticMap = tilemapGraph?.Graph;
            if (tilemapGraph.IsNull() || tacticMap == null) return;
            
            RevealedRoomsCache.List.Synchronize(tilemapGraph.RevealedRooms);
            _turnOfLastDraw = _flow.Turns;
            SpriteRange tileRange = _spriteRangeValue.SafeGetValue();
            Node selectedNode = _selectedNode.SafeGetObject();
            using (Materials.Pool(out var availableMaterials))
            using (PoolableDictionary<int, Material>.Pool(out var materials))
            {
                foreach (TacticMapRoom discoveredRoom in tilemapGraph.RevealedRooms)
                {
                    foreach (EDirection direction in AllDirections)
                    {
                        // Only exits with a timer and without an exit zone get a frontier.
                        if (!_flow.HasExitTimer(discoveredRoom, direction, out _) ||
                            _flow.HasExitZone(discoveredRoom, direction)) continue;
                        DrawFrontier(tacticMap, tileRange, availableMaterials, materials, discoveredRoom, direction);
                    }
                }
            }
        }

        private void DrawFrontier(TacticMapGraph tacticMap, SpriteRange tileRange,
            List<Material> availableMaterials, Dictionary<int, Material> materials,
            TacticMapRoom room, EDirection direction)
        {
            using var nodePool = PoolableList<Node>.Pool(out List<Node> startingNodes);
            using var otherPool = PoolableList<Node>.Pool(out List<Node> otherNodes);
            
            tacticMap.FillNextRoomFrontierNodes(room, direction, startingNodes, otherNodes);
            
            // The flag swaps the roles of the two node sets: one set receives sprites, and the
            // other is what the neighbor rules are checked against.
            List<Node> writeNodes = _drawFromTheSourceRoom.SafeGetOrDefault() ? startingNodes : otherNodes;
            List<Node> readNodes = _drawFromTheSourceRoom.SafeGetOrDefault() ? otherNodes : startingNodes;
            foreach (Node node in writeNodes)
            {
                Material material = GetMaterial(node, materials, availableMaterials);
                using NeighborsCache cache =
                    NeighborsCache.Pool(node, readNodes, _ignoreElevation.SafeGetOrDefault());
                DrawSprites(node, cache, tileRange, material);
            }
        }

        private void DrawSprites(Node node, NeighborsCache cache, SpriteRange range, Material material)
        {
            using var poolable = PoolableList<SSprite>.Pool();
            List<SSprite> list = poolable.List;
            range.FillSprites(cache, list);
            foreach (SSprite sprite in list) Draw(node, sprite.sprite, sprite.flipX, sprite.flipY, sprite.color, material);
        }

        private Material GetMaterial(Node node, Dictionary<int, Material> materials, List<Material> available)
        {
            int elevation = node.Elevation();
            if (materials.TryGetValue(elevation, out Material material)) return material;
            // Example: frontier nodes at elevations 0, 0 and 2 with no available materials create
            // two copies, and the second node at elevation 0 reuses the first copy from the
            // dictionary.
            if (available.IsNullOrEmpty())
            {
                materials[elevation] = material = new Material(_material);
                Materials.Add(material);
            }
            else materials[elevation] = material = available.RemoveAndGetLast();

            // The node's elevation is written to the material's _areaElevation shader property, so
            // materials are shared only by nodes at the same elevation.
            material.SetInt(ElevationPropertyId, elevation);
            return material;
        }
    }
}
