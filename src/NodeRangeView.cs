/*
 * Base painter for a set of map nodes that a subclass supplies through PoolRange. FetchAndDraw
 * draws each node's border sprites and animations, chosen from the node's neighbours within the
 * set, then passes the node to OnDraw. The drawn nodes are kept in Cache so NeedsRedraw can
 * compare them with the current set. The animation table loads asynchronously from Start and is
 * released on destroy; animations are skipped until it has loaded.
 */
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.Tilemaps;
using Values;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class NodeRangeView : SubGraphPainter
    {
        [SerializeField] private SpriteRangeValue _spriteRangeValue;
        [SerializeField] private AnimationRangeValue _animationBorderRange;
        [SerializeField] private string _animationPrefix;
        [SerializeField] protected TacticMapFlowManager _flow;

        private CharacterAnimationsTable _animationTable;
        private AsyncOperationHandle<CharacterAnimationsTable> _animationTableLoadOperation;

        /// <summary>
        /// Implementations return a pooled list that the caller disposes; range is the list to
        /// read.
        /// </summary>
        public abstract PoolableList<Node> PoolRange(out List<Node> range);
        /// <summary>
        /// Holds the nodes of the last draw. FetchAndDraw appends to it and only OnClear empties
        /// it.
        /// </summary>
        private PoolableList<Node> Cache { get; set; } = PoolableList<Node>.Pool();

        private CharacterAnimationsTable AnimationTable => _animationTable;

        /// <summary>
        /// Unity runs an IEnumerator Start as a coroutine, so the table load can span frames.
        /// </summary>
        IEnumerator Start()
        {
            return LoadAnimationTable(_animationPrefix);
        }

        private void OnDestroy()
        {
            Cache.Free();
            ReleaseAnimationTable();
        }
        
        protected override bool NeedsRedraw(Node target)
        {
            // Without a flow manager, tilemap graph or graph, this always asks for a redraw, while
            // FetchAndDraw then draws nothing.
            if ( _flow.IsNull() || _flow.TilemapGraph.IsNull() || _flow.TilemapGraph.Graph == null ) return true;
            using (PoolRange(out List<Node> drawn))
            {
                // Redraws whenever Identical reports that the cached and current node lists
                // differ.
                return !Cache.List.Identical(drawn);
            }
        }

        internal override void FetchAndDraw()
        {
            if ( _flow.IsNull() || _flow.TilemapGraph.IsNull() || _flow.TilemapGraph.Graph == null ) return;
            var spriteRange = _spriteRangeValue.SafeGetValue();
            var animationRange = _animationBorderRange.SafeGetValue();
            using (PoolRange(out List<Node> drawn))
            {
                Cache.List.AddRange(drawn);
                foreach (var node in drawn)
                {
                    // Neighbour data is pooled per node from that node and the full drawn set.
                    using (NeighborsCache neighborsCache = NeighborsCache.Pool(node, drawn))
                    {
                        DrawSprites(node, neighborsCache, spriteRange);
                        DrawAnimations(node, neighborsCache, animationRange, AnimationTable);
                        OnDraw(node, neighborsCache);
                    }
                }
            }

        }

        protected override void OnClear()
        {
            Cache.List.Clear();
        }

        protected virtual void OnDraw(Node node, NeighborsCache cache)
        {

        }

        private void DrawSprites(Node node, NeighborsCache cache, SpriteRange range)
        {
            using (var spritePool = PoolableList<SSprite>.Pool())
            {
                var sprites = spritePool.List;
                range.FillSprites(cache, sprites);

                foreach (var sprite in sprites)
                {
                    Draw(node, sprite.sprite, sprite.flipX, sprite.flipY, sprite.color, (Material)null);
                }
            }
        }

        private void DrawAnimations(Node node, NeighborsCache cache, AnimationRange range, CharacterAnimationsTable table)
        {
            // The table stays null until LoadAnimationTable completes.
            if (table == null) return;

            using (var animationPool = PoolableList<SAnimation>.Pool())
            {
                var animations = animationPool.List;
                range.FillAnimations(cache , animations);

                foreach (var animation in animations)
                {
                    var fallbackAnimation = table.GetAnimNoFallback(animation.animation);
                    var pointerAnimation = fallbackAnimation.GetOrientedAnim();
                    Draw(node, pointerAnimation.Sprites, animation.flipX, animation.flipY, animation.color);
                }
            }
        }

        private IEnumerable<ValueDropdownItem<string>> GetAnimationTables()
        {
            return CharacterAnimationsTable.GetValueDropdownPrefixTable();
        }

        private IEnumerator LoadAnimationTable(string prefix)
        {
            _animationTableLoadOperation = CharacterAnimationsTable.LoadAsync(prefix);
            yield return _animationTableLoadOperation;
            _animationTable = _animationTableLoadOperation.Result;
        }

        private void ReleaseAnimationTable()
        {
            // The handle is released only once a table has been loaded.
            if (_animationTable != null)
            {
                Addressables.Release(_animationTableLoadOperation);
                _animationTable = null;
            }
        }
    }
}
