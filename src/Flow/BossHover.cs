/*
 * Works out whether the boss or an active tower is drawn over a point or under the cursor, and
 * uses that for unit transparency and hover state. Raycast fires a 2D ray through the camera on
 * the "Gameplay" layer and stores its hit count in Hits. IsGameObjectRaycasted then reads only
 * those first Hits entries, so each check depends on the most recent Raycast call. During node
 * selection, ComputeHoveredNodes adds the boss or tower anchor node to the hovered list. Target
 * then sets hover and alpha flags from where the hovered node and each anchor sit in that list.
 */
using Rentetor.Tools;
using UnityEngine;
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using static Rentetor.Tools.ListExtensions;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class BossHover : NodeSelectorModule
    {
        #region Static readonly

        #endregion
        
        #region Serialized fields

        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private Camera _camera;
        [SerializeField] private List<CharacterParty> _parties;
        
        #endregion

        #region Constructor

        #endregion
        
        #region Fields
        
        /// <summary>
        /// Lazily allocated through Raycasts with 30 slots and reused for every cast, so a ray
        /// through more than 30 colliders keeps only what fits in the buffer.
        /// </summary>
        private RaycastHit2D[] _raycasts;

        #endregion

        #region Properties

        // Cached
        private RaycastHit2D[] Raycasts => _raycasts ?? (_raycasts = new RaycastHit2D[30]);
        
        private TacticMapGraph Graph => _flow?.TacticMap;
        /// <summary>
        /// Count of valid entries in Raycasts from the last Raycast call; slots at or past this
        /// index are ignored.
        /// </summary>
        private int Hits { get; set; }
        
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it refers to the most recently awakened
        /// BossHover while that object lives.
        /// </summary>
        public static BossHover Instance { get; private set; }

        #endregion
        
        #region Methods

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// Returns true when a collider under the ray through world belongs to the boss or an
        /// active tower. Returns false when nothing is hit, when there is no graph, or when view is
        /// itself the boss or a tower, so those never fade behind themselves.
        /// </summary>
        public bool IsBehindBossOrTower(CharacterInstanceView view, Vector3 world)
        {
            if (!Raycast(world))
                return false;

            if (Graph == null)
                return false;

            using (PoolableList<GameObject>.Pool(out var objects))
            using (Graph.PoolPropModules(out List<Tower> towers))
            {
                objects.AddNotNullNoDuplicate(Graph?.Boss?.gameObject);
                
                foreach (var tower in towers)
                {
                    objects.AddNotNullNoDuplicate(tower?.Instance?.gameObject);
                }

                // The list holds only boss and tower objects at this point, so a match means the
                // checked unit is one of them.
                if (objects.Contains(view.gameObject))
                    return false;

                foreach (var go in objects)
                {
                    if (IsGameObjectRaycasted(go))
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }

        /// <summary>
        /// Gathers the distinct non-null instances of every party and sets each view's alpha flag
        /// from IsBehindBossOrTower at its current position. This re-casts once per unit and
        /// overwrites Hits each time.
        /// </summary>
        public void CheckAllUnits()
        {
            using (var instances = PoolableList<CharacterInstance>.Pool())
            {
                foreach (var party in _parties)
                {
                    instances.List.AddRangeNotNullNoDuplicate(party.Instances);
                }

                foreach (var instance in instances.List)
                {
                    var result = IsBehindBossOrTower(instance.View, instance.transform.position);
                    instance.View.SetAlpha(result);
                }
            }
        }

        /// <summary>
        /// Returns early when nothing is under the cursor, which also leaves Hits valid for the
        /// IsGameObjectRaycasted checks made by both handlers.
        /// </summary>
        public override void ComputeHoveredNodes(NodeSelectorContext context)
        {
            if (!Raycast(context.world))
            {
                return;
            }
            
            HandleBossHoveredNodes(context);
            HandleTowersHoveredNodes(context);
        }

        public override void Target(NodeSelectorContext context)
        {
            TryHoverBoss(context);
            TryHoverTowers(context);
        }

        /// <summary>
        /// Converts world to a screen point and back into a camera ray, so the ray runs from the
        /// camera through that point rather than from the point itself. The length is unlimited and
        /// the ray is masked to the "Gameplay" layer.
        /// </summary>
        private bool Raycast(Vector3 world)
        {
            var mask = LayerMask.GetMask("Gameplay");
            
            var screen = _camera.WorldToScreenPoint(world);
            var ray = _camera.ScreenPointToRay(screen);
            
            Hits = Physics2D.GetRayIntersectionNonAlloc(ray, Raycasts, float.MaxValue, mask);
            
            return Hits > 0;
        }

        /// <summary>
        /// Scans only the first Hits results and skips entries with no collider. Returns true on
        /// the first collider whose object passes IsDescendantOf against go.
        /// </summary>
        private bool IsGameObjectRaycasted(GameObject go)
        {
            for (var i = 0; i < Hits; i++)
            {
                var raycast = Raycasts[i];

                if (raycast.collider == null)
                    continue;
                
                if (raycast.collider.gameObject == null)
                    continue;

                if (raycast.collider.gameObject.IsDescendantOf(go))
                    return true;
            }

            return false;
        }
        
        private void HandleBossHoveredNodes(NodeSelectorContext context)
        {
            var boss = context.graph.Boss;

            if (boss == null || boss.CurrentNode == null)
                return;

            using (boss.PoolNodes(context.graph, out var nodes))
                HandleEntityNodes(context, boss.gameObject, boss.CurrentNode, nodes);
        }
        
        private void HandleTowersHoveredNodes(NodeSelectorContext context)
        {
            using (var towers = context.graph.PoolPropModules<Tower>())
            {
                foreach (var tower in towers.List)
                {
                    if (IsActive(tower))
                    {
                        HandleEntityNodes(context, tower.Instance.gameObject, tower.Origin, tower.Nodes);
                    }
                }
            }
        }

        /// <summary>
        /// Adds currentNode to the hovered list when go is under the cursor, using
        /// AddNotNullNoDuplicate so the node appears at most once.
        /// </summary>
        private void HandleEntityNodes(NodeSelectorContext context, GameObject go, Node currentNode, List<Node> nodes)
        {
            if (!IsGameObjectRaycasted(go))
            {
                return;
            }

            // An entity covering at most two nodes is skipped when one of them is already hovered.
            // For example, a boss on nodes A and B with A already in hoveredNodes adds nothing,
            // while an entity covering three or more nodes is added regardless.
            if (nodes.Count <= 2 && context.hoveredNodes.ContainsAny(nodes))
            {
                return;
            }
            
            context.hoveredNodes.AddNotNullNoDuplicate(currentNode);
        }
        
        private void TryHoverBoss(NodeSelectorContext context)
        {
            var boss = context.graph.Boss;

            if (boss == null || boss.CurrentNode == null)
                return;

            CheckHovered(context, boss.CurrentNode, out var hovered, out var alphad);
            
            boss.SetAlphad(alphad);
            boss.SetIsHovered(hovered);
        }

        private void TryHoverTowers(NodeSelectorContext context)
        {
            using (var towers = context.graph.PoolPropModules<Tower>())
            {
                foreach (var tower in towers.List)
                {
                    if (IsActive(tower))
                    {
                        TryHoverTower(context, tower);
                    }    
                }    
            }
        }
        
        private void TryHoverTower(NodeSelectorContext context, Tower tower)
        {
            CheckHovered(context, tower.Origin, out var hovered, out var alphad);
            tower.Instance.View.SetAlpha(alphad);
        }
        
        /// <summary>
        /// hovered is true only when origin is the hovered node itself. alphad is true when origin
        /// is in the list but placed after the hovered node.
        /// </summary>
        private void CheckHovered(NodeSelectorContext context, Node origin, out bool hovered, out bool alphad)
        {
            var currentIndex = context.hoveredNodes.IndexOf(context.hovered);
            
            hovered = context.hovered == origin;
            
            // Example: hoveredNodes [A, B] with hovered A (index 0) and origin B (index 1) gives
            // alphad true. If the hovered node is absent, IndexOf returns -1, so any listed origin
            // other than the hovered node is alphad.
            if (!hovered && context.hoveredNodes.Contains(origin) && currentIndex < context.hoveredNodes.IndexOf(origin))
                alphad = true;
            else
                alphad = false;
        }

        /// <summary>
        /// A tower counts only if it is non-null, active, revealed and its instance is alive. Both
        /// hover passes skip every other tower.
        /// </summary>
        private bool IsActive(Tower tower)
        {
            if (tower == null)
                return false;
            
            if (tower.Active == false)
                return false;
            
            if (tower.Revealed == false)
                return false;

            if (tower.Instance.Alive == false)
                return false;

            return true;
        }

        #endregion
        
    }
}
