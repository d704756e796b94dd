/*
 * Defines tile props that shape movement and sight. Obstacle answers whether its nodes block
 * pathfinding or horizontal or vertical line of sight, and it can mark its nodes as blocked. Hole
 * is a module type with no members of its own.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class Hole : PropModule
    {
    }
    /// <summary>
    /// Prop module for an Obstacle, blocks pathfinding or line of sight.
    /// </summary>
    public class Obstacle : PropModule
    {
        bool _blockPathfinding = false;
        bool _blockLineOfSight = false;
        bool _blockLineOfSightVertical = false;
        public int TrueElevation { get; private set; }
        /// <summary>
        /// A semi-obstacle blocks movement but neither kind of line of sight.
        /// </summary>
        public bool IsSemiObstacle => _blockPathfinding && !_blockLineOfSight && !_blockLineOfSightVertical;

        public Obstacle(bool blockPathFinding, bool blockLineOfSight, bool blockLineOfSightVertical)
        {
            _blockPathfinding = blockPathFinding;
            _blockLineOfSight = blockLineOfSight;
            _blockLineOfSightVertical = blockLineOfSightVertical;
            SetElevation(1);
        }

        /// <summary>
        /// Blocks only when the flag is set and the target is one of this prop's nodes. Half the
        /// true elevation, by integer division, is the threshold. With TrueElevation 3 it is 1, so
        /// an origin at altitude 0 is blocked and one at 2 is not. At altitude 1 it is blocked only
        /// when TrueElevation exceeds the origin's elevation.
        /// </summary>
        public bool BlocksLineOfSight(Node origin, Node target)
        {
            var somethingAtNodeExist = ContainsNode(target);
            if (_blockLineOfSight is false || somethingAtNodeExist is false)
            {
                return false;
            }

            var originElevation = origin.Elevation();
            var trueElevation = TrueElevation;
            var originAltitude = origin.GetAltitude();
            var midpoint = trueElevation / 2;
            if (originAltitude < midpoint)
            {
                return true;
            }
            var reversedMidpoint = trueElevation / 2;
            if (originAltitude > reversedMidpoint)
            {
                return false;
            }
            return originAltitude == reversedMidpoint && trueElevation > originElevation;
        }

        internal bool BlocksLineOfSightVertical(Node node)
        {
            var somethingExist = ContainsNode(node);
            return _blockLineOfSightVertical && somethingExist;
        }

        internal bool BlocksPathFinding(Node node)
        {
            var somethingExist = ContainsNode(node);
            return _blockPathfinding && somethingExist;
        }

        /// <summary>
        /// True elevation is the given elevation plus the room tilemap's elevation. The base is 0
        /// when no prop, tilemap or RoomTilemap component is found, so the constructor's call gives
        /// 1 if _prop is not yet set.
        /// </summary>
        public void SetElevation(int elevation)
        {
            int tilemapBaseElevation = 0;
            int baseElevation = elevation;
            if (_prop is not null && _prop.Tilemap.IsNotNull() && _prop.Tilemap.TryGetComponent<LevelBuilding.RoomTilemap>(out var roomTilemapA))
            {
                tilemapBaseElevation = roomTilemapA.Elevation;
            }
            TrueElevation = tilemapBaseElevation + baseElevation;
        }

        /// <summary>
        /// Marks every node of the prop as blocked when the obstacle blocks pathfinding. A false
        /// return means nothing was changed.
        /// </summary>
        public bool TryBlock()
        {
            if (_blockPathfinding is false)
            {
                return false;
            }
            foreach (var node in _prop.Nodes)
            {
                node.BlockNode(true);
            }
            return true;
        }

        public override string ToString()
        {
            return "Obstacle " + Origin?.ToString();
        }
    }
}
