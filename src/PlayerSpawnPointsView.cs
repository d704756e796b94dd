/*
 * Supplies the player spawn points as the node range to show, and draws nothing extra per node.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    public class PlayerSpawnPointsView : NodeRangeView
    {
        [SerializeField] private NodeListValue _spawnPoints;
        
        /// <summary>
        /// The caller owns the returned pool and must dispose it to give the list back.
        /// </summary>
        public override PoolableList<Node> PoolRange(out List<Node> range)
        {
            PoolableList<Node> pool = PoolableList<Node>.Pool(out range);
            range.Synchronize(_spawnPoints.GetValue);
            return pool;
        }

        protected override void OnDraw(Node node, NeighborsCache cache)
        {
        }
    }
}
