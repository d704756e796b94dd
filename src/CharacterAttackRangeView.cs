/*
 * Paints attack-range nodes on the tactic map for the character standing on the hovered node. Each
 * refresh gathers nodes into a shared cache: the hovered unit's full attack nodes, or only those
 * in its facing direction when its direction is locked. When the hovered unit is not an enemy, or
 * no unit is hovered, every other agent with a locked direction adds its facing-direction nodes as
 * well. The cache is then painted, and it keeps its nodes until OnClear empties it.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/View/CharacterAttackRangeView")]
    internal class CharacterAttackRangeView : SubGraphPainter
    {
        [SerializeField]
        private NodeReference _hoveredNode;
        [SerializeField]
        private BoolTarget _attackPreview;
        [SerializeField]
        private TacticMapFlowManager _flow;
        [SerializeField]
        private UnitsRangeCache _unitsRangeCache;
        [SerializeField]
        private PainterView _view;
        [SerializeField]
        private bool _showVirtualNodes;

        /// <summary>
        /// Nodes accumulate across DrawUnitRange calls and are emptied only by OnClear. The list is
        /// created on first use with room for 500.
        /// </summary>
        private List<Node> _cache;
        private List<Node> Cache => _cache ??= new List<Node>(500);

        /// <summary>
        /// Unit drawn by the last FetchAndDraw, possibly null. NeedsRedraw compares it with the
        /// current hovered unit, so hovering a different character, or moving off one, triggers a
        /// redraw.
        /// </summary>
        private CharacterInstance Current;

        protected override bool NeedsRedraw(Node target)
        {
            return Current != GetUnit();
        }

        internal override void FetchAndDraw()
        {
            // No range is shown while a special action or an attack is in progress.
            if (Context.isSpecialAction || Context.isAttack)
                return;

            base.FetchAndDraw();

            CharacterInstance unit = GetUnit();
            Current = unit;

            bool currentDirectionOnly = _unitsRangeCache.LockedDirection(unit);
            DrawUnitRange(unit, currentDirectionOnly);

            // An enemy shows only its own range. Otherwise the locked-direction ranges of all
            // other agents are overlaid on it.
            if (unit.IsNotNull() && unit.IsEnemy())
            {
                Draw();
                return;
            }

            if (_flow != null && _flow.TacticMap != null && _flow.TacticMap.Agents != null)
            {
                foreach (CharacterInstance agent in _flow.TacticMap.Agents)
                {
                    if (agent != unit)
                    {
                        if (_unitsRangeCache.LockedDirection(agent))
                        {
                            DrawUnitRange(agent, true);
                        }
                    }
                }
            }

            Draw();
        }

        protected override void OnClear()
        {
            base.OnClear();
            Cache.Clear();

            Current = null;
        }

        private CharacterInstance GetUnit()
        {
            if (_attackPreview.SafeGetValue(false))
                return null;

            if (_hoveredNode.Object == null)
                return null;

            if (!_flow.TacticMap.TryFindCharacterOnNode(_hoveredNode.Object, out CharacterInstance unit))
                return null;

            return unit;
        }

        private void DrawUnitRange(CharacterInstance unit, bool currentDirectionOnly)
        {
            // A null unit, a dead unit or a unit with no cached range adds nothing.
            if(unit.IsNull() || !unit.Alive || !_unitsRangeCache.TryGetRange(unit, out UnitRange unitRange))
                return;

            if(currentDirectionOnly)
            {
                Node currentNode = unit.CurrentNode;
                EDirection currentDirection = unit.CurrentDirection;
                using (PoolableList<Node>.Pool(out List<Node> nodes))
                {
                    // Pivots are gathered with the unit's own node included, then kept only where
                    // the direction from that node equals the way the unit faces. For example, a
                    // unit facing north keeps only the pivots that lie north of it.
                    unitRange.FillAttackPivotsWithOrigin(currentNode, nodes);

                    foreach (Node node in nodes)
                    {
                        EDirection direction = node.DirectionFromNotAligned(currentNode);
                        if (direction == currentDirection)
                        {
                            Cache.Add(node);
                        }
                    }
                }
            }
            else
            {
                Cache.AddRange(unitRange.attackNodes);
            }
        }

        private void Draw()
        {
            foreach (Node node in Cache)
            {
                // Nodes missing from the map's node set are skipped unless virtual nodes are
                // enabled.
                if (_showVirtualNodes || _flow.TacticMap.NodesHash.Contains(node))
                {
                    Draw(node, _view);
                }
            }
        }
    }
}
