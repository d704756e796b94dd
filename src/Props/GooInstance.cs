/*
 * Places a goo sprite at a map node and sorts it against the ground surface cached for that node.
 */
using Rentetor.Extensions;
using UnityEngine;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.Audio;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Props
{ 
    public class GooInstance : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private DepthSortable _depthSortable;

        internal void Init(Node origin, GroundSurfaceCache groundSurfaceCache)
        {
            name = $"Goo [{origin}]";
            transform.position = origin.ElevatedPosition;
            _depthSortable.CurrentNode = origin;
            // When the cache has no entry for the node, the renderer keeps its prefab sorting
            // layer and order.
            if (groundSurfaceCache.TryGetSurfaceSorting(origin, out string groundLayer, out int groundOrder))
            {
                _renderer.sortingLayerName = groundLayer;
                // Sits two orders above the ground surface in the same layer, so a ground order of
                // 10 gives 12.
                _renderer.sortingOrder = (groundOrder + 2);
            }
        }
    }
}
