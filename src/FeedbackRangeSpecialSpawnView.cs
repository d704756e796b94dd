/*
 * Paints the tiles and animated borders that mark the special spawn points of the current tilemap
 * graph. FetchAndDraw finds the spawn nodes for _spawnData and builds a neighbour cache around
 * each one, limited to the other spawn nodes. The sprite range and the animation range read that
 * cache to pick pieces from the shape of the area. Border animations come from a table that loads
 * asynchronously in Start and is released in OnDestroy. Until that load finishes, only the tile
 * sprites are drawn.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace Rentetor.ValleLia.TacticMap
{
    internal class FeedbackRangeSpecialSpawnView : SubGraphPainter
    {
        [SerializeField] private TilemapGraph _graph = default;
        [SerializeField] private SpriteRange _tileRange = default;
        [SerializeField] private AnimationRange _borderRange = default;
        [SerializeField] private SpecialSpawnData _spawnData = default;
        [SerializeField] private string _animationPrefix = default;
        private CharacterAnimationsTable _animationTable;
		/// <summary>
		/// Kept after loading because Addressables.Release needs this handle to free the table.
		/// </summary>
		private AsyncOperationHandle<CharacterAnimationsTable> _animationTableLoadOperation;

        private CharacterAnimationsTable AnimationTable => _animationTable;

        /// <summary>
        /// Unity runs a Start that returns IEnumerator as a coroutine, so the load runs across
        /// frames and AnimationTable stays null in the meantime.
        /// </summary>
        private IEnumerator Start()
		{
            return LoadAnimationTable(_animationPrefix);
        }

        private void OnDestroy()
        {
            ReleaseAnimationTable();
        }

        /// <summary>
        /// Every target is redrawn on each pass, so no drawn state has to be compared with the
        /// previous one.
        /// </summary>
        protected override bool NeedsRedraw(Node target)
        {
            return true;
        }

        internal override void FetchAndDraw()
        {
            base.FetchAndDraw();
            // The base call still runs before this guard, so with no graph the painter only does
            // its base work and draws nothing extra.
            if (_graph == null || _graph.Graph == null) { return; }

            using (var allSpawnPoints = PoolableList<SpecialSpawn>.Pool())
            using (var allNodes = PoolableList<Node>.Pool())
            {
                // The pooled lists are returned when each using block ends, so neither list may be
                // kept past this method.
                _graph.Graph.FillSpecialSpawnPoints(_spawnData, allSpawnPoints.List);
                foreach (var spawnPoint in allSpawnPoints.List)
                {
                    allNodes.List.Add(_graph.Graph.GetSpawnNode(spawnPoint.position));
                }

                foreach (var node in allNodes.List)
                {
                    // Only spawn nodes count as neighbours, so a spawn node with no spawn node
                    // beside it gets the pieces for an isolated cell. The cache is returned to its
                    // pool after each node.
                    using (var neighborsCache = NeighborsCache.Pool(node, allNodes.List))
                    {
                        DrawSprites(node, neighborsCache, _tileRange);
                        DrawAnimations(node, neighborsCache, _borderRange, AnimationTable);
                    }
                }
            }
        }

        private void DrawSprites(Node node, NeighborsCache cache, SpriteRange range)
        {
            using (var allSprites = PoolableList<SSprite>.Pool())
            {
                var sprites = allSprites.List;
                range.FillSprites(cache, sprites);
                foreach (var sprite in sprites)
                {
                    Draw(node, sprite.sprite, sprite.flipX, sprite.flipY, sprite.color);
                }
            }
        }

        private void DrawAnimations(Node node, NeighborsCache cache, AnimationRange range, CharacterAnimationsTable table)
        {
            // Lets a redraw that runs before the table has loaded still draw the tile sprites,
            // leaving out only the borders.
            if (table == null) { return; }
            using (var allAnimations = PoolableList<SAnimation>.Pool())
            {
                var animations = allAnimations.List;
                range.FillAnimations(cache, animations);
                foreach (var animation in animations)
                {
                    // Each animation name is looked up in the loaded table, and its oriented
                    // frames are handed to the sprite-array Draw overload.
                    var anim = table.GetAnimNoFallback(animation.animation).GetOrientedAnim();
                    Draw(node, anim.Sprites, flipX: animation.flipX, flipY: animation.flipY, color: animation.color);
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
            // The result is stored only after the handle completes, which is why the draw code
            // checks the table for null.
            _animationTable = _animationTableLoadOperation.Result;
        }

		private void ReleaseAnimationTable()
		{
			// Clearing the field afterwards makes a second call do nothing.
			if (_animationTable)
			{
				UnityEngine.AddressableAssets.Addressables.Release(_animationTableLoadOperation);
				_animationTable = null;
			}
		}
	}
}
