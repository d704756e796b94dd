/*
 * Decides which map props are faded and which registered views are drawn transparent, so that
 * units stay visible behind raised tiles. A per-prop cache holds each prop's original colour,
 * whether it is currently faded, and the list of graph nodes it hides. FillNodesBehind fills that
 * list on demand, and BuildCache fills it for every prop, one prop per frame. SeeThrough and
 * HidePropsMasking first restore every prop through ClearHiddenProps, then fade the chosen props,
 * then call SetInstances so each registered view re-derives its transparency from the cache.
 * Alphad separately uses camera raycasts to decide whether one view should be transparent.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.Tilemaps;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "DepthSorting", menuName = "ValleLia/TacticMap/DepthSorting")]
    internal class DepthSorting : RentetorScriptableObject
    {
        /// <summary>
        /// Scratch state for one depth query, taken from StaticPooler and returned either by
        /// Dispose, which makes it usable in a using block, or by StaticPooler.Free. The hits list
        /// exists only between Prepare and ResetElement.
        /// </summary>
        private class DepthComputationContext : IPoolable, System.IDisposable
        {
            public TacticMapGraph graph;
            public Node node;
            public Transform transform;
            public float transparencyCheckRadius;
            /// <summary>
            /// Fixed buffer for the non-allocating 2D ray query in Hits. Unity fills at most its
            /// length, so colliders beyond the tenth along a ray are ignored.
            /// </summary>
            public RaycastHit2D[] transparencyChecks = new RaycastHit2D[10];
            /// <summary>
            /// Tilemaps gathered by Hits across all three rays of one Alphad call.
            /// </summary>
            public PoolableList<Tilemap> hits;

            public void Prepare()
            {
                hits = PoolableList<Tilemap>.Pool();
            }

            public void ResetElement()
            {
                graph = null;
                node = null;
                transform = null;
                transparencyCheckRadius = 0;
                // Gives the pooled list back before dropping the reference, and expects hits to
                // have been set by Prepare since the last reset.
                hits.Free();
                hits = null;
            }

            public void Dispose()
            {
                StaticPooler.Free(this);
            }
        }

        /// <summary>
        /// Per-prop state: the colour to restore, whether the prop is currently faded, and the
        /// nodes it hides from the camera.
        /// </summary>
        private class PropCache
        {
            public Prop prop;
            public bool masked;
            public Color color = Color.white;
            public List<Node> hiddenNodes  = new List<Node>(10);

            public PropCache(Prop p)
            {
                prop = p;
                // Captures the prop's colour at creation. Show restores exactly this value and
                // Hide derives the faded colour from it, so either call overwrites colour changes
                // made to the prop later.
                color = prop.Color;
            }

            public void Show()
            {
                // Inactive props are left untouched, including their masked flag.
                if (!prop.Active) return;

                prop.SetColor(color);
                masked = false;
            }

            public void Hide()
            {
                if (!prop.Active) return;
                // The faded colour is the captured colour at half alpha, not half the current
                // alpha, so calling Hide twice does not fade the prop further.
                prop.SetColor(color.SetAlpha(0.5f));
                masked = true;
            }

        }

        [SerializeField] private TacticMapFlowManager _flow;

        /// <summary>
        /// Created on first access through PropsCache with room for 100 entries.
        /// </summary>
        private Dictionary<Prop, PropCache> _propsCache;
        /// <summary>
        /// Not serialized, so registrations live only in memory and are never written into the
        /// asset.
        /// </summary>
        [System.NonSerialized] private List<IDepthSortable> _views;
        private Dictionary<Prop, PropCache> PropsCache => _propsCache ??= new Dictionary<Prop, PropCache>(100);
        private List<IDepthSortable> Views => _views ??= new List<IDepthSortable>(100);

        /// <summary>
        /// Uses the raw fields so that clearing never allocates collections that were never used.
        /// </summary>
        internal void Clear()

        {
            _propsCache?.Clear();
            _views?.Clear();
        }
        internal void Register(IDepthSortable view, bool toggle)
        {
            // True adds the view through AddNotNullNoDuplicate and false removes it. Only
            // registered views are refreshed by SetInstances and ClearHiddenProps.
            if (toggle) Views.AddNotNullNoDuplicate(view);
            else Views.Remove(view);
        }

        /// <summary>
        /// Casts three camera rays, one through the view's position and one each at
        /// transparencyCheckRadius to its left and right, and collects every Gameplay-layer tilemap
        /// they cross. Each raised tile on those tilemaps is matched to its prop. The view is
        /// alphad when its node is hidden by such a prop, or when a ray hit something while the
        /// view is neither on nor in front of any of those props. Returns false without raycasting
        /// for a view with no node, a non-positive radius or no map.
        /// </summary>
        internal bool Alphad(IDepthSortable view, float transparencyCheckRadius)
        {
            if (view.CurrentNode == null || transparencyCheckRadius <= 0 || _flow.TacticMap == null) return false;

            var context = StaticPooler<DepthComputationContext>.Get();
            context.transform = view.transform;
            context.node = view.CurrentNode;
            context.transparencyCheckRadius = transparencyCheckRadius;
            context.graph = _flow.TacticMap;
            // Non-short-circuit | makes all three rays run so each adds its tilemaps to
            // context.hits; with || the side rays would be skipped after a first hit.
            bool viewNeedsTransparency = Hits(context, Vector3.zero) | Hits(context, Vector3.left) | Hits(context, Vector3.right);

            bool alphad = false;
            bool beforeAtLeastOneTilemap = false;
            foreach (var tilemap in context.hits.List)
            {
                CheckBeforeOrBehindTilemap(context, tilemap, out bool newAlphad, out bool newBeforeAtLeastOneProp);
                alphad |= newAlphad;
                beforeAtLeastOneTilemap |= newBeforeAtLeastOneProp;
            }
            StaticPooler<DepthComputationContext>.Free(context);

            //natural alphad | svegarde de distance 
            return alphad || (viewNeedsTransparency && !beforeAtLeastOneTilemap);
        }

        /// <summary>
        /// Fades every prop that occupies highestNode, leaves all other props opaque, then
        /// refreshes the registered views.
        /// </summary>
        internal void SeeThrough(Node highestNode)
        {
            // Restores all props first, so only the props found in this call stay faded.
            ClearHiddenProps();

            using (var props = PoolableList<Prop>.Pool())
            {
                _flow.TacticMap.FillPropsContainingNode(highestNode, props.List);

                foreach (var prop in props.List)
                {
                    // A cached prop only needs fading, and the masked check avoids re-applying the
                    // colour.
                    if (PropsCache.TryGetValue(prop, out PropCache propCache))
                    {
                        if (!propCache.masked) propCache.Hide();
                        continue;
                    }

                    using (var context = StaticPooler<DepthComputationContext>.Get())
                    using (var nodes = PoolableList<Node>.Pool())
                    {
                        context.graph = _flow.TacticMap;
                        // Called for its side effect: FillNodesBehind creates and stores the cache
                        // entry for an uncached prop, which is why the indexer below finds it. The
                        // node list itself is discarded.
                        FillNodesBehind(context, prop, nodes.List);
                    }
                    propCache = PropsCache[prop];
                    propCache.Hide();
                }
            }
            SetInstances();
        }

        /// <summary>
        /// Fades every prop that hides node, so a unit standing on node stays visible. A null node
        /// only restores all props and refreshes the views.
        /// </summary>
        internal void HidePropsMasking(Node node)
        {
            ClearHiddenProps();
            if (node == null)
            {
                SetInstances();
                return;
            }
            using (var modded = PoolableList<Prop>.Pool())
            using (var hiddenNodes = PoolableList<Node>.Pool())
            using (var props = PoolableList<Prop>.Pool(_flow.TacticMap.Props))
            using (var context = StaticPooler<DepthComputationContext>.Get())
            {
                context.graph = _flow.TacticMap;
                foreach (var prop in props.List)
                {
                    if (prop.Tile == null) continue;
                    // Props with no height that also sit at ground level are never faded.
                    if (prop.Size.z <= 0 && prop.Origin.Coordinates.z <= 0) continue;
                    // Nodes that a prop hides always have x and y at least equal to the prop
                    // origin's, because FillNodesBehind filters them that way. A prop whose origin
                    // lies past node on either axis can therefore be skipped before the costlier
                    // lookup.
                    if (prop.Origin.Coordinates.x > node.Coordinates.x) continue;
                    if (prop.Origin.Coordinates.y > node.Coordinates.y) continue;

                    hiddenNodes.List.Clear();
                    FillNodesBehind(context, prop, hiddenNodes.List);
                    if (!hiddenNodes.List.Contains(node)) continue;
                    modded.List.Add(prop);
                }

                foreach (var prop in modded.List)
                {
                    // FillNodesBehind above stores an entry for each prop it processes, so this
                    // lookup finds it; the else branch creates one otherwise.
                    if (PropsCache.TryGetValue(prop, out PropCache propCache))
                    {
                        propCache.Hide();
                        continue;
                    }

                    propCache = new PropCache(prop);
                    PropsCache[prop] = propCache;
                    propCache.Hide();
                }
            }

            SetInstances();
        }

        /// <summary>
        /// Restores every cached prop's colour and sets each view that has a node back to its own
        /// alphad value, undoing what SeeThrough, HidePropsMasking and SetAlpha applied.
        /// </summary>
        internal void ClearHiddenProps()
        {
            foreach (var cache in PropsCache) cache.Value.Show();
            foreach (var view in Views) if (view?.CurrentNode != null) view.Set(view.alphad);
        }

        private void SetInstances()
        {
            foreach (var view in Views) SetAlpha(view);
        }

        /// <summary>
        /// Chooses a view's transparency from the prop cache, starting from the view's own alphad
        /// flag. The first cache entry in dictionary order whose prop occupies or hides the view's
        /// node decides. A view standing on a prop copies that prop's faded state, a view behind an
        /// opaque prop becomes transparent, and a view behind a faded prop becomes opaque. For
        /// example, a unit behind a wall that HidePropsMasking has faded is drawn opaque, while a
        /// unit behind an unfaded wall is drawn transparent.
        /// </summary>
        public void SetAlpha(IDepthSortable depthSortable)
        {
            if (depthSortable?.CurrentNode == null) return;

            bool alphad = depthSortable.alphad;
            bool masked = false;
            bool notMasked = false;
            foreach (var cache in PropsCache)
            {
                if (cache.Key.Nodes.Contains(depthSortable.CurrentNode))
                {
                    alphad = cache.Value.masked;
                    break;
                }
                if (cache.Value.hiddenNodes.Contains(depthSortable.CurrentNode))
                {
                    notMasked = cache.Value.masked;
                    masked |= !cache.Value.masked;
                    alphad = masked || !cache.Value.masked;
                    break;
                }
            }

            if (masked) alphad = true;
            else if (notMasked) alphad = false;

            depthSortable.Set(alphad);
        }

        /// <summary>
        /// Classifies a node for drawing. It is Hidden when an opaque prop hides it or when it lies
        /// on a faded prop, and Gameplay when it or its Up or Left neighbour lies on any cached
        /// prop; otherwise it is Ground. Only props already in the cache are considered.
        /// </summary>
        internal EVisibilityState GetVisibility(Node node)
        {
            //little trick to keep tile underground
            foreach (var cache in PropsCache)
            {
                if (!cache.Value.masked && cache.Value.hiddenNodes.Contains(node)) return EVisibilityState.Hidden;
                if (cache.Value.masked && cache.Key.Nodes.Contains(node)) return EVisibilityState.Hidden;
            }

            // left holds the Up neighbour and right holds the Left neighbour; either may be null,
            // and a null neighbour is skipped in the test below.
            Node left = _flow.TacticMap.Neighbour(node, EDirection.Up);
            Node right = _flow.TacticMap.Neighbour(node, EDirection.Left);

            /// if the prop is visibly in front of the player : played Prop 
            foreach (var cache in PropsCache)
            {
                if (cache.Key.Nodes.Contains(node) || left != null && cache.Key.Nodes.Contains(left) || right != null && cache.Key.Nodes.Contains(right)) return EVisibilityState.Gameplay;
            }

            return EVisibilityState.Ground;
        }

        /// <summary>
        /// Coroutine that fills the hidden-node list of every prop on the map, yielding after each
        /// prop to spread the work over frames. A prop that is already cached keeps its stored
        /// list, because FillNodesBehind returns that list unchanged.
        /// </summary>
        internal IEnumerator BuildCache()
        {
            using (var nodesBehind = PoolableList<Node>.Pool())
            using (var allProps = PoolableList<Prop>.Pool(_flow.TacticMap.Props))
            using (var context = StaticPooler<DepthComputationContext>.Get())
            {
                context.graph = _flow.TacticMap;
                foreach (var prop in allProps.List)
                {
                    nodesBehind.List.Clear();
                    FillNodesBehind(context, prop, nodesBehind.List);
                    if (!PropsCache.TryGetValue(prop, out PropCache propCache))
                    {
                        propCache = new PropCache(prop);
                        PropsCache[prop] = propCache;
                    }

                    // nodesBehind is a separate pooled copy, so clearing the cached list before
                    // refilling it from that copy loses nothing.
                    propCache.hiddenNodes.Clear();
                    propCache.hiddenNodes.AddRangeNotNullNoDuplicate(nodesBehind.List);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Casts one camera ray through the view's position shifted by offset times the radius; for
        /// example, Vector3.left with radius 0.5 aims half a unit to the left. Returns true when
        /// the ray crosses any collider on the Gameplay layer, whether or not it is a tilemap, but
        /// only tilemap hits are added to context.hits.
        /// </summary>
        private bool Hits(DepthComputationContext context, Vector3 offset)
        {
            offset *= context.transparencyCheckRadius;
            int gameplayMask = LayerMask.GetMask("Gameplay");
            // The world point goes to screen space and back into a camera ray, so the test follows
            // the camera's view direction rather than a fixed world axis.
            var point = CameraUtility.main.WorldToScreenPoint(context.transform.position + offset);
            int count = Physics2D.GetRayIntersectionNonAlloc(CameraUtility.main.ScreenPointToRay(point), context.transparencyChecks, float.MaxValue, gameplayMask);
            for (int i = 0; i < count; i++)
            {
                var tilemap = context.transparencyChecks[i].collider?.GetComponent<Tilemap>();

                // Colliders without a Tilemap component are skipped.
                if (tilemap.SafeIsUnityNull()) continue;

                context.hits.List.AddNotNullNoDuplicate(tilemap);
            }

            return count > 0;
        }

        /// <summary>
        /// ORs the per-tile results over one tilemap. Tiles with no height are skipped.
        /// </summary>
        private void CheckBeforeOrBehindTilemap(DepthComputationContext context, Tilemap tilemap, out bool alphad, out bool beforeAtLeastOneProp)
        {
            alphad = false;
            beforeAtLeastOneProp = false;
            foreach (var tilePosition in tilemap.EnumerateTilePositions<MsTile>())
            {
                if (tilePosition.tile.Size.z <= 0) continue;

                CheckBeforeOrBehindTile(context, tilemap, tilePosition, out bool newAlphad, out bool beforeProp);
                alphad |= newAlphad;
                beforeAtLeastOneProp |= beforeProp;
            }
        }

        /// <summary>
        /// Finds the prop under one raised tile and tests the view's node against it. alphad is set
        /// when the view's node is among the nodes that prop hides; the check stops early when the
        /// view stands on the prop or in front of it.
        /// </summary>
        private void CheckBeforeOrBehindTile(DepthComputationContext context, Tilemap tilemap, TilemapExtensions.TilePosition<MsTile> tilePos, out bool alphad, out bool beforeAtLeastOneProp)
        {
            alphad = false;
            beforeAtLeastOneProp = false;

            Vector3 centerPosition = tilemap.GetCellCenterWorld(tilePos.cell);
            Node tileNode = context.graph.GetNodeGroundPosition(centerPosition);
            Prop tileProp = null;
            if (tileNode != null)
            {
                context.graph.HasProp2D(tileNode, out tileProp, out MsTile _tile);
                // The tile the graph reports at this node must be the same tile as on the tilemap.
                // On a mismatch it logs a warning and the tile counts as neither before nor
                // behind.
                if (_tile != tilePos.tile)
                {
                    Debug.LogWarning($"{name} Found {_tile} instead of {tilePos.tile}", this);
                    return;
                }
            }

            // A true result means the view stands on or in front of the prop, so the prop's hidden
            // nodes are not needed.
            if (CheckBeforeOrBehindProp(context, tileProp, out beforeAtLeastOneProp)) return;

            var deleted = PoolableList<Node>.Pool();
            FillNodesBehind(context, tileProp, deleted.List);
            if (deleted.List.Contains(context.node)) alphad = true;
            deleted.Free();
        }

        /// <summary>
        /// Returns true when the view's position relative to the prop is already decided: its node
        /// is one of the prop's nodes, or its y or x is below the prop origin's.
        /// beforeAtLeastOneProp is set when the view is on the prop, or below it and within
        /// distance 1 of a prop node. For example, with origin (3,3) and the view at (2,5), x is
        /// below 3, so it returns true and sets the flag only if some prop node is at distance 1 or
        /// less. A null prop returns false.
        /// </summary>
        private bool CheckBeforeOrBehindProp(DepthComputationContext context, Prop prop, out bool beforeAtLeastOneProp)
        {
            var node = context.node;

            beforeAtLeastOneProp = false;
            if (prop == null) return false;
            if (prop.Nodes.Contains(node))
            {
                beforeAtLeastOneProp = true;
                return true;
            }

            if (node.Coordinates.y < prop.Origin.Coordinates.y || node.Coordinates.x < prop.Origin.Coordinates.x)
            {
                foreach (var propNode in prop.Nodes)
                {
                    if (node.Distance(propNode) > 1) continue;
                    beforeAtLeastOneProp = true;
                    break;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Appends the nodes this prop hides to the caller's list and records them as the prop's
        /// hiddenNodes; a cached prop just contributes its stored list. Otherwise it samples the
        /// columns over the prop's footprint and the two cells past its far corners, removes the
        /// prop's own nodes, and keeps only nodes that are lower than the prop's highest node and
        /// not before its origin. Anything the list already held also goes through the filter and
        /// into the cache, so callers pass an empty list.
        /// </summary>
        private void FillNodesBehind(DepthComputationContext context, Prop prop, List<Node> nodesBehindTheTile)
        {
            if (prop == null)
            {
                Debug.LogError(name + " null prop?", this);
                return;
            }

            if (PropsCache.TryGetValue(prop, out var propCache))
            {
                nodesBehindTheTile.AddRangeNotNullNoDuplicate(propCache.hiddenNodes);
                return;
            }

            // Stored before computing; the same entry object is filled at the end.
            propCache = new PropCache(prop);
            PropsCache[prop] = propCache;

            //surface
            FillNodesBehindSurface(context, prop, nodesBehindTheTile);

            //corners
            FillNodesBehindCorners(context, prop, nodesBehindTheTile);

            // lowestZ takes the maximum z over the prop's nodes, starting from 0, and the same
            // loop removes the prop's own nodes from the result.
            int lowestZ = 0;
            foreach (var node in prop.Nodes)
            {
                lowestZ = Mathf.Max(lowestZ, node.Coordinates.z);
                nodesBehindTheTile.Remove(node);
            }

            // optimize results
            for (int i = nodesBehindTheTile.Count - 1; i >= 0; i--)
            {
                Node node = nodesBehindTheTile[i];
                // Example: for a prop with nodes up to z 2 and origin (4,4), node (5,6,1) is kept,
                // while (3,6,1) and (5,6,2) are removed.
                if (node.Coordinates.z < lowestZ
                    && node.Coordinates.x >= prop.Origin.Coordinates.x
                    && node.Coordinates.y >= prop.Origin.Coordinates.y) continue;
                nodesBehindTheTile.RemoveAt(i);
            }

            propCache.hiddenNodes.AddRangeNotNullNoDuplicate(nodesBehindTheTile);
        }

        /// <summary>
        /// Walks every footprint cell, x steps Left and y steps Up from the origin, and collects
        /// graph nodes at heights from the ground up to the cell's own z, in steps of 0.25 world
        /// units.
        /// </summary>
        private void FillNodesBehindSurface(DepthComputationContext context, Prop prop, List<Node> nodesBehindTheTile)
        {
            for (int x = 0; x < prop.Size.x; x++)
                for (int y = 0; y < prop.Size.y; y++)
                {
                    var node = context.graph.DistantNeighbour(prop.Origin, EDirection.Left, x);
                    node = context.graph.DistantNeighbour(node, EDirection.Up, y);
                    if (node != null)
                    {
                        var nextPos = node.Position;
                        var zend = node.Coordinates.z;
                        // Odd heights are raised to the next even one. For example, z 3 gives zend
                        // 4 and five samples at 0, 0.25, 0.5, 0.75 and 1.0 above the cell.
                        if (zend % 2 == 1) zend++;
                        for (int z = 0; z <= zend; z++)
                        {
                            Vector3 pos = nextPos + z * Vector3.up * 0.25f;
                            context.graph.FillNodesAtPosition(pos, nodesBehindTheTile);
                        }
                    }
                }
        }

        /// <summary>
        /// Adds the column just past the prop's far edge along Up (Size.y steps from the origin)
        /// and along Left (Size.x steps). Each is sampled from the ground up to, but excluding, the
        /// z of the last footprint cell on that line. Only the cells in line with the origin are
        /// checked, not the whole edge.
        /// </summary>
        private void FillNodesBehindCorners(DepthComputationContext context, Prop prop, List<Node> nodesBehindTheTile)
        {
            //top corner
            {
                var topCorner = context.graph.DistantNeighbour(prop.Origin, EDirection.Up, prop.Size.y);
                var topCornerBefore = context.graph.DistantNeighbour(prop.Origin, EDirection.Up, prop.Size.y - 1);
                if (topCorner != null && topCornerBefore != null)
                {
                    int zcount = topCornerBefore.Coordinates.z;
                    var nextPos = topCorner.Position;
                    // The bound is strict: a last cell at z 2 gives samples at 0 and 0.25 only.
                    for (int z = 0; z < zcount; z++)
                    {
                        Vector3 pos = nextPos + z * Vector3.up * 0.25f;
                        context.graph.FillNodesAtPosition(pos, nodesBehindTheTile);
                    }
                }
            }
            //right corner
            {
                var rightCorner = context.graph.DistantNeighbour(prop.Origin, EDirection.Left, prop.Size.x);
                var rightCornerBefore = context.graph.DistantNeighbour(prop.Origin, EDirection.Left, prop.Size.x - 1);
                if (rightCorner != null && rightCornerBefore != null)
                {
                    int zcount = rightCornerBefore.Coordinates.z;
                    var nextPos = rightCorner.Position;
                    for (int z = 0; z < zcount; z++)
                    {
                        Vector3 pos = nextPos + z * Vector3.up * 0.25f;
                        context.graph.FillNodesAtPosition(pos, nodesBehindTheTile);
                    }
                }
            }
        }
    }
}
