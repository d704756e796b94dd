/*
 * Highlights, on an elevation-focus display, the graph nodes at exactly the attacker's altitude,
 * along with the destructible props and bosses tied to those nodes. DrawAttack first collects the
 * matching nodes from the attack graph and its extended graph. It then turns them into Vector4
 * cells, gathers shadow volumes for destructibles and bosses, and passes both lists to the display
 * in a single call. The attacker, weapon and origin of the last draw are cached, so NeedsRedraw
 * only asks for a new draw when one of them changes. OnClear disables the display with the
 * configured fade duration and resets that cache.
 */
namespace Rentetor.ValleLia.TacticMap
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Rentetor.ValleLia.Abilities;
    using Rentetor.ValleLia.LevelBuilding;
    using Rentetor.ValleLia.Pathfinding;
    using Rentetor.ValleLia.TacticMap.Props;
    using Rentetor.ValleLia.Weapons;
    using Rentetor.Rendering;
    using Rentetor.Tools;
    using Rentetor.Tools.Tilemaps;
    using Values;

    internal class ElevationFocusAttackView : AttackView
    {
        [SerializeField] private bool _complexMode = true;
        [SerializeField] private bool _includeBoss = true;
        [SerializeField] private bool _includeDestructible = true;
        [SerializeField] private ElevationFocusData _elevationFocus;
        [SerializeField] private FloatValueRef _fadeDuration;
        
        [SerializeField] private List<WeaponSystem> _ignoredSystems;
        [SerializeField] private List<Ability> _ignoredAbilities;
        [SerializeField] private int _complexModeMinElevation;
        
        
        
        //cache
        private CharacterInstance _attacker;
        private WeaponInstance _weapon;
        private Node _origin;

        /// <summary>
        /// Hovering a node never triggers a redraw here; only a change of attack can.
        /// </summary>
        protected override bool NeedsRedraw(Node target) => false;
        /// <summary>
        /// Redraws only when the feature is enabled and the base check passes. In that case it
        /// redraws when the attack is null, or when its attacker, weapon or origin differs from
        /// what the last DrawAttack stored.
        /// </summary>
        protected override bool NeedsRedraw(AttackContext attack) => 
            _elevationFocus.Enable &&
            base.NeedsRedraw(attack) &&
            (attack == null ||
             _attacker != attack.Attacker ||
             _weapon != attack.Weapon ||
             _origin != attack.Origin);

        internal override void DrawAttack(AttackContext attack)
        {
            // Skips when disabled, when there is no attack, when the attack carries an ignored
            // ability, or when the weapon's system is ignored. If Safe() yields null anywhere in
            // the chain, null is what gets looked up in the ignore list.
            if (!_elevationFocus.Enable || attack == null || attack.HasAnyAbility(_ignoredAbilities) ||
                _ignoredSystems.Contains(attack.Weapon.Safe()?.Sheet.Safe()?.System)) return;
            
            // The cache is written before drawing so the next NeedsRedraw compares against this
            // attack.
            _attacker = attack.Attacker;
            _weapon = attack.Weapon;
            _origin = attack.Origin;

            // All three working lists go back to the pool when this block exits.
            using (PoolableList<Node>.Pool(out var nodes))
            using (PoolableList<Vector4>.Pool(out var cells))
            using (PoolableList<SOrthographicShadowVolume>.Pool(out var volumes))
            {
                // Nodes must be filled first, because cells and volumes are both derived from
                // them.
                FillNodes(attack, nodes);
                FillCells(attack, nodes, cells);
                FillVolumes(attack, nodes, volumes);
                _elevationFocus.SetComplexDisplayElevation(volumes, cells, .25f);
            }
        }

        private void FillNodes(AttackContext attack, List<Node> nodes)
        {
            // Altitude is compared by exact integer equality, so only nodes level with the
            // attacker are kept.
            var attackerNodeAltitude = attack.Origin.GetAltitude();
            foreach (var graphNode in attack.Graph.NodesHash)
                if (IsValidNode(attack, attackerNodeAltitude, graphNode))
                    nodes.Add(graphNode);

            // Nodes from the extended graph are tested with the same altitude rule and appended
            // after the main graph's nodes.
            using (attack.ExtendGraph.PoolNodes(out var extraNodes))
            {
                foreach (var extraNode in extraNodes)
                    if (IsValidNode(attack, attackerNodeAltitude, extraNode))
                        nodes.Add(extraNode);
            }
        }

        private void FillCells(AttackContext attack, List<Node> nodes, List<Vector4> cells)
        {
            foreach(var node in nodes)
                cells.Add(GetCoords(node));
        }

        private void FillVolumes(AttackContext attack, List<Node> nodes, List<SOrthographicShadowVolume> volumes)
        {
            FillDestructiblesVolumes(attack, nodes, volumes);
            FillBossVolumes(attack, nodes, volumes);
        }

        private void FillDestructiblesVolumes(AttackContext attack, List<Node> nodes, List<SOrthographicShadowVolume> volumes)
        {
            // Turning off _includeDestructible leaves destructibles out of the volumes entirely.
            if (!_includeDestructible) return;
            
            var graph = attack.Graph;
            var attackerNodeAltitude = attack.Origin.GetAltitude();
            using (graph.PoolPropModules<Destructible>(out var destructibles))
            {
                foreach (var destructible in destructibles)
                {
                    using (PoolableList<Node>.Pool(out var destructibleNodes))
                    {
                        destructible.FillNodes(destructibleNodes);
                        // A destructible qualifies when any of its nodes is already in the focus
                        // list, or when any of them sits at the attacker's altitude.
                        if(!nodes.ContainsAny(destructibleNodes) && !IsAnyValidNode(attack, attackerNodeAltitude, destructibleNodes))
                            continue;
                        
                        var prop = destructible.Prop;
                        // Props with no room tilemap have no elevation to build a cell from, so
                        // they are skipped.
                        if (!prop.TryGetRoomTilemap(out var roomTilemap))
                            continue;

                        // The cell is derived from the destructible's origin at the room tilemap's
                        // elevation, then mapped to the prop tile's position to place its volumes.
                        var currentCell = destructible.Origin.RoundUpAndGetCellWithElevation(prop.Tilemap, roomTilemap.Elevation);
                        var tilePos = prop.Tilemap.GetTilePosition(prop.Tile, currentCell);
                        _elevationFocus.FillVolumes(roomTilemap, tilePos, volumes);
                    }
                }
            }
        }

        private void FillBossVolumes(AttackContext attack, List<Node> nodes, List<SOrthographicShadowVolume> volumes)
        {
            if (!_includeBoss) return;
            
            var graph = attack.Graph;
            var grid = graph.Grid;
            using (PoolableList<BossModuleInstance>.Pool(out var bossInstances))
            {
                // Only bosses whose modules sit on the focus nodes are collected.
                graph.FillBossModuleOnNode(nodes, bossInstances);
                foreach (var bossInstance in bossInstances)
                {
                    var boss = bossInstance.Owner;
                    // The cell carries a flip taken from the boss's facing, so its volume mirrors
                    // along with the sprite.
                    var cell = GetCell(grid, boss.CurrentNode, boss.CurrentDirection);
                
                    _elevationFocus.FillVolumes(boss.Sheet, bossInstance.Sheet, cell, volumes);
                }
            }
        }

        protected override void OnClear()
        {
            base.OnClear();
            // The display is switched off with the fade duration, and the cache is then nulled so
            // the next NeedsRedraw sees a change.
            _elevationFocus.DisableDisplayElevation(_fadeDuration);
            _attacker = null;
            _weapon = null;
            _origin = null;
        }

        private bool IsValidNode(AttackContext attack, int attackerNodeAltitude, Node node) =>
            node.GetAltitude() == attackerNodeAltitude;

        private bool IsAnyValidNode(AttackContext attack, int attackerNodeAltitude, IEnumerable<Node> nodes)
        {
            foreach (var node in nodes)
                if (IsValidNode(attack, attackerNodeAltitude, node))
                    return true;
            return false;
        }

        /// <summary>
        /// The cell's z component is overwritten with the node's elevation value.
        /// </summary>
        private Vector4 GetCoords(Node node) => node.ElevatedPosition.SetZ(node.Elevation());
        private SCellPosition GetCell(GridLayout grid, Node node, EDirection direction)
        {
            var cell = node.RoundUpAndGetCellWithElevation(grid, node.Elevation());
            return new SCellPosition {cell = cell, flipX = CharacterInstanceView.GetFlip(direction)};
        }
    }
}
