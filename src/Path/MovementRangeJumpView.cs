/*
 * Draws jump markers for a character's movement range, keeping only range nodes that have at least
 * one edge to a cell at another elevation or more than one cell away. FetchAndDraw picks the unit:
 * a hovered enemy, or else the selected unit. DrawUnitRange splits that unit's cached range by
 * elevation and encodes each kept node's cell and jump directions into a Vector4 array on a
 * material instance for its elevation. It then draws range sprites with that material. The range
 * version drawn last lets NeedsRedraw skip work until the unit or its cached range changes, and
 * OnClear resets that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DTTools.Extensions;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Grid = UnityEngine.Grid;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [AddComponentMenu("ValleLia/TacticMap/View/MovementRangeJumpView")]
    internal class MovementRangeJumpView : SubGraphPainter
    {
        /// <summary>
        /// One bit per cardinal direction, so a node's jump directions combine; for example North
        /// and West give 1 | 8 = 9, and All is 15.
        /// </summary>
        [Flags]
        private enum EJumpDirectionFlag : short
        {
            None,
            North = 1 << 0,
            East = 1 << 1,
            South = 1 << 2,
            West = 1 << 3,
            All = North | East | South | West,
        }

        [SerializeField] private NodeListValue _tileExcludes;
        [SerializeField] private CharacterInstanceReference _selectedUnit;
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private UnitsRangeCache _unitsRangeCache;
        [SerializeField] private Material _playerMaterial;
        [SerializeField] private Material _enemyMaterial;
        [SerializeField] private SpriteRangeValue _spriteRange;
        [SerializeField] private bool _splitElevation = true;

        /// <summary>
        /// Clones of the player or enemy source material, kept across draws and handed out again by
        /// GetOrCreate so that each elevation group in one draw gets its own instance.
        /// </summary>
        [NonSerialized] private List<Material> _playerMaterials;
        [NonSerialized] private List<Material> _enemyMaterials;
        /// <summary>
        /// Fixed buffer of 60 vectors reused by every ComputeMaterial call, so the shader array is
        /// always sent with the same length.
        /// </summary>
        private Vector4[] _coordinates;
        /// <summary>
        /// Version of the cached range drawn last; -1 means nothing was recorded since the last
        /// clear or since a draw that bailed out.
        /// </summary>
        private int _latestRangeCacheVersion = -1;
        private CharacterInstance Current;

        private List<Material> PlayerMaterials => _playerMaterials ??= new List<Material>();
        private List<Material> EnemyMaterials => _enemyMaterials ??= new List<Material>();
        private Vector4[] Coordinates => _coordinates ??= new Vector4[60];
        private Grid Grid => _flow.TilemapGraph.Grid;


        protected override bool NeedsRedraw(Node target)
        {
            CharacterInstance unit = GetUnit();

            if (Current != unit) 
                return true;

            // Besides a change of unit, a redraw is needed when there is no unit or cached range,
            // or when the cache now holds a different range version than the one drawn.
            return !unit.IsNotNull() ||  !_unitsRangeCache.TryGetRange(unit, out UnitRange range) || range == null || range.Version != _latestRangeCacheVersion;
        }

        internal override void FetchAndDraw()
        {
            if (Context.isSpecialAction || Context.isAttack)
                return;

            base.FetchAndDraw();
            
            // Current is filled by the lookup when a character stands on the hovered node. It is
            // replaced by the selected unit when nothing is hovered, nobody stands there, or a
            // unit is selected and the hovered character is not an enemy.
            if (_hoveredNode.Object == null || !_flow.TacticMap.TryFindCharacterOnNode(_hoveredNode.Object, out Current) || _selectedUnit.Object != null && !Current.IsEnemy())
            {
                Current = _selectedUnit.Object;
            }
            
            DrawUnitRange(Current);
        }

        protected override void OnClear()
        {
            Current = null;
            _latestRangeCacheVersion = -1;
            base.OnClear();
        }

        /// <summary>
        /// Accepts every node; the draw loop calls base.TryRequestNode explicitly to filter nodes.
        /// </summary>
        protected override bool TryRequestNode(Node node)
        {
            return true;
        }

        /// <summary>
        /// Uses the same rule as FetchAndDraw but does not write Current, so NeedsRedraw can
        /// compare the result with the unit drawn last.
        /// </summary>
        private CharacterInstance GetUnit()
        {
            if (_hoveredNode.Object == null
                || !_flow.TacticMap.TryFindCharacterOnNode(_hoveredNode.Object, out var unit)
                || _selectedUnit.Object != null && !unit.IsEnemy())
            {
                unit = _selectedUnit.Object;
            }

            return unit;
        }

        private void DrawUnitRange(CharacterInstance unit)
        {
            // Reset first so that a draw that bails out is not recorded as matching the cached
            // range.
            _latestRangeCacheVersion = -1;

            if (unit == null || !_unitsRangeCache.TryGetRange(unit, out UnitRange range))
                return;

            bool isEnemy = unit.IsEnemy();

            // Bails out when the unit is an enemy and has no enemy material, and in every case
            // when the player material is missing.
            if (isEnemy && _enemyMaterial.IsNull() || _playerMaterial.IsNull())
                return;

            _latestRangeCacheVersion = range.Version;
            // Enemy clones are used only when the enemy material is set, differs from the player
            // material and the unit is an enemy.
            bool changeMaterialColor = _playerMaterial != _enemyMaterial && _enemyMaterial.IsNotNull() && isEnemy;
            Material srcMaterial = changeMaterialColor ? _enemyMaterial : _playerMaterial;
            List<Material> materials = changeMaterialColor ? EnemyMaterials : PlayerMaterials;
            SpriteRange spriteRange = _spriteRange.GetValue;

            // srcMaterials is this draw's pool of cached instances; GetOrCreate removes from it,
            // so no two elevation groups share a material.
            using var __srcMaterials = materials.Pool(out var srcMaterials);
            using var __nodes = PoolableHashSet<Node>.Pool(range.moveNodes, out var nodes);
            using var __floorsElevations = PoolableDictionary<int, PoolableHashSet<Node>>.Pool(out var floorElevations);
			
            // Example: move nodes at elevations 0, 0 and 2 give two groups, {0: two nodes, 2: one
            // node}, each drawn with its own material.
            SplitByElevation(nodes, floorElevations);
			
            foreach (var (elevation, moveNodes) in floorElevations)
            {
                var set = moveNodes.Set;
                Material material = GetOrCreate(srcMaterial, srcMaterials, materials);
                // Looping over a pooled enumerator instead of the set itself lets nodes without
                // jumps be removed from set inside the loop.
                using var __enumerator = set.Pool(out var enumerator);
                using var __coordinates = PoolableList<Vector4>.Pool(out var coordinates); 
                foreach (Node node in enumerator)
                {
                    EJumpDirectionFlag flag = GetFlag(node, nodes, range);

                    if (flag == EJumpDirectionFlag.None)
                    {
                        set.Remove(node);
                        continue;
                    }
					
                    Vector4 vector = GetVector(node, flag);
                    coordinates.Add(vector);
                }

                ComputeMaterial(material, elevation, coordinates);
                // Only the jump nodes left in set are drawn, but neighbour lookups use the full
                // move set nodes, so sprite shapes reflect the whole range.
                DrawSprites(set, nodes, spriteRange, material);
            }
            floorElevations.FreeValuesAndClear();
        }
		
        private static void SplitByElevation(HashSet<Node> moveNodes, Dictionary<int, PoolableHashSet<Node>> splitRanges)
        {
            foreach (Node node in moveNodes)
            {
                int elevation = node.Elevation();

                if (!splitRanges.TryGetValue(elevation, out var collection))
                {
                    collection = PoolableHashSet<Node>.Pool();
                    splitRanges[elevation] = collection;
                }

                collection.Set.Add(node);
            }
        }

        /// <summary>
        /// An edge counts as a jump when its target is at another elevation or more than one cell
        /// away. For example, a North edge to a higher cell plus an East edge two cells away gives
        /// North | East = 3, while plain one-cell moves on one level add nothing.
        /// </summary>
        private EJumpDirectionFlag GetFlag(Node node, HashSet<Node> moveNodes, UnitRange range)
        {
            EJumpDirectionFlag flags = EJumpDirectionFlag.None;

            using var __edges = PoolableList<UnitRange.SEdge>.Pool(out var edges);
            range.FillValidEdges(node, edges);

            foreach (UnitRange.SEdge edge in edges)
            {
                Node target = edge.to;

                if (node.ElevationDeltaTo(target) != 0 || node.Distance(target) > 1)
                {
                    flags |= GetFlag(edge);
                }
            }

            return flags;
        }

        /// <summary>
        /// Any direction other than the four cardinal ones yields None.
        /// </summary>
        private EJumpDirectionFlag GetFlag(UnitRange.SEdge edge)
        {
            return edge.from.DirectionToNotAligned(edge.to) switch
            {
                EDirection.North => EJumpDirectionFlag.North,
                EDirection.East  => EJumpDirectionFlag.East,
                EDirection.South => EJumpDirectionFlag.South,
                EDirection.West => EJumpDirectionFlag.West,
                _ => EJumpDirectionFlag.None
            };
        }

        /// <summary>
        /// The buffer is cleared before refilling so entries from a previous group do not linger
        /// past _jumpQuantity.
        /// </summary>
        private void ComputeMaterial(Material material, int elevation, List<Vector4> coordinates)
        {
            material.SetInt("_areaElevation", elevation);
            material.SetInt("_jumpQuantity", coordinates.Count);
            var array = Coordinates;
            array.Clear();
            array.FillArrayWith(coordinates);
            material.SetVectorArray("_jumpCoordinates", array);
        }
		
        private void DrawSprites(HashSet<Node> nodes, HashSet<Node> range, SpriteRange spriteRange, Material material = null)
        {
            foreach (var node in nodes)
            {
                if (!base.TryRequestNode(node))
                    continue;
                
                using NeighborsCache cache = NeighborsCache.Pool(node, range, !_splitElevation);

                if (_tileExcludes.IsNull() || !_tileExcludes.Contains(node))
                {
                    DrawSprites(node, cache, spriteRange, material);
                }
            }
        }

        private void DrawSprites(Node node, NeighborsCache cache, SpriteRange range, Material material = null)
        {
            using var __sprites = PoolableList<SSprite>.Pool(out var sprites);
            range.FillSprites(cache, sprites);

            foreach (var sprite in sprites)
            {
                Draw(node, sprite.sprite, sprite.flipX, sprite.flipY, sprite.color, material);
            }
        }
        
        private Vector4 GetVector(Node node, EJumpDirectionFlag flag)
        {
            // The flags are passed as a float to the cell's ToVector4, so flags 9 become 9f.
            return node.RoundUpAndGetCellWithElevation(Grid).ToVector4((float)flag);
        }
        
        /// <summary>
        /// Takes the last free instance from available, or else clones source, names the clone with
        /// its index and adds it to all so later draws can reuse it.
        /// </summary>
        private Material GetOrCreate(Material source, List<Material> available, List<Material> all)
        {
            if (available.IsNullOrEmpty())
            {
                Material material = new Material(source)
                {
                    name = source.name + " (Instance) " + all.Count
                };
                all.Add(material);
                return material;
            }

            return available.RemoveAndGetLast();
        }
    }
}
