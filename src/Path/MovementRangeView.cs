/*
 * Draws the movement range of a character or vehicle on the tactic map. TryGetRange resolves the
 * entity and its cached range. DrawUnitRange groups the move nodes by elevation and gives each
 * group its own material instance carrying that elevation and the entity's cell. Enemies always
 * get base range sprites, while players get them only when the base-range flag is on. Players also
 * get a surge sprite per node through the separate surge drawer. The range version drawn last lets
 * NeedsRedraw skip unchanged ranges, and OnClear resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DTTools.Extensions;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.References;
using Values;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Grid = UnityEngine.Grid;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [AddComponentMenu("ValleLia/TacticMap/View/MovementRangeView")]
    internal class MovementRangeView : SubGraphPainter
    {
        [SerializeField] private NodeListValue _tileExcludes;
        [SerializeField] private CharacterInstanceReference _selectedUnit;
        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private UnitsRangeCache _unitsRangeCache;
        [SerializeField] private FloatValue _zoomValue;
        [SerializeField] private Material _playerMaterial;
        [SerializeField] private Material _enemyMaterial;
        [SerializeField] private SpriteRangeValue _spriteRange;
        [SerializeField] private List<Sprite> _surgeSprites;
        [SerializeField] private Material _surgeMaterial;
        [SerializeField] private BoolValueRef _playerDrawBaseRange;
        [SerializeField] private MovementRangeSurgeView _surgeDrawer;
        [SerializeField] private bool _splitElevation = true;
        [SerializeField] private bool _splitDodge = true;
        [SerializeField] private ColorValueRef _surgeColor;

        /// <summary>
        /// Version of the cached range drawn last; -1 after a clear.
        /// </summary>
        private int _latestRangeCacheVersion = -1;

        /// <summary>
        /// Property IDs are looked up once so that material calls avoid string lookups.
        /// </summary>
        private static readonly int ElevationPropertyId = Shader.PropertyToID("_areaElevation");
        private static readonly int SelectedCharacterPropertyId = Shader.PropertyToID("_selectedCharacterPosition");

        private static readonly int ZoomValueID = Shader.PropertyToID("_zoomValue");
        private ConcretePooler<RangeCache> _rangePooler;
        /// <summary>
        /// Clones of the source materials kept across draws and reused by GetOrCreate, one per
        /// elevation group within a draw.
        /// </summary>
        [NonSerialized] private List<Material> _playerMaterials;
        [NonSerialized] private List<Material> _enemyMaterials;

        private ConcretePooler<RangeCache> RangePooler => _rangePooler ??= new ConcretePooler<RangeCache>(4);
        private IEntity Current { get; set; }
        private List<Material> PlayerMaterials => _playerMaterials ??= new List<Material>();
        private List<Material> EnemyMaterials => _enemyMaterials ??= new List<Material>();
        private Grid Grid => _flow.TilemapGraph.Grid;
		
        /// <summary>
        /// Redraw when the resolved entity differs from Current, when no range resolves, or when
        /// the cached range's version differs from the one drawn.
        /// </summary>
        protected override bool NeedsRedraw(Node target)
        {
            TryGetRange(out var range, out _, out var entity);

            if (Current != entity) 
                return true;

            return range == null || range.Version != _latestRangeCacheVersion;
        }

        internal override void FetchAndDraw()
        {
            if (Context.isSpecialAction || Context.isAttack)
                return;
            
            base.FetchAndDraw();

            if (TryGetRange(out var range, out bool isPlayer, out IEntity entity))
            {
                // The entity's current node becomes the selected character position sent to every
                // group's material.
                DrawUnitRange(range, !isPlayer, entity.CurrentNode);
            }
        }

        protected override void OnClear()
        {
            Current = null;
            _latestRangeCacheVersion = -1;
            // The surge sprites belong to a separate drawer, so they are cleared here along with
            // this view's sprites.
            _surgeDrawer.Clear();
            base.OnClear();
        }

        protected override bool TryRequestNode(Node node)
        {
            return true;
        }

        /// <summary>
        /// Tries the character from GetUnit first. If it has no cached range, the method falls back
        /// to a vehicle on the hovered node, but only when no selected unit is on a node; a vehicle
        /// is always treated as a player entity. On failure every output is null or false.
        /// </summary>
        private bool TryGetRange(out UnitRange range, out bool isPlayer, out IEntity entity)
        {
            var unit = GetUnit();
            if (unit.IsNotNull() && _unitsRangeCache.TryGetRange(unit, out range) && range != null)
            {
                isPlayer = unit.IsPlayer();
                entity = unit;
                return true;
            }

            if (!TryGetSelectedUnit(out _) && _flow.TacticMap.TryFindVehicleOnNode(_hoveredNode.Object, out var vehicle) && _unitsRangeCache.TryGetRange(vehicle, out range))
            {
                isPlayer = true;
                entity = vehicle;
                return true;
            }

            range = null;
            isPlayer = false;
            entity = null;
            return false;
        }

        /// <summary>
        /// With only one of the two present, that one is used. With both, a hovered enemy wins and
        /// the selection is used otherwise; for example, hovering an ally while a unit is selected
        /// keeps the selected unit's range.
        /// </summary>
        private CharacterInstance GetUnit()
        {
            TryGetSelectedUnit(out var selectedUnit);
            TryGetHoveredUnit(out var hovered);
            
            if (selectedUnit.IsNull())
                return hovered;
			
            if (hovered.IsNull())
                return selectedUnit;

            if (hovered.IsEnemy())
                return hovered;
			
            return selectedUnit;
        }

        private bool TryGetSelectedUnit(out CharacterInstance unit)
        {
            unit = null;
            // A selected unit that is not on a node counts as no selection.
            if (_selectedUnit.Object.IsNotNull() && _selectedUnit.Object.CurrentNode != null)
            {
                unit = _selectedUnit.Object;
            }

            return unit.IsNotNull();
        }

        private bool TryGetHoveredUnit(out CharacterInstance unit)
        {
            return _flow.TacticMap.TryFindCharacterOnNode(_hoveredNode.Object, out unit);
        }

        private void DrawUnitRange(UnitRange range, bool isEnemy, Node node)
        {
            // Bails out for an enemy without an enemy material, and always when the player
            // material is missing; the drawn version is then left unchanged.
            if (isEnemy && _enemyMaterial.IsNull() || _playerMaterial.IsNull())
                return;
            
            _latestRangeCacheVersion = range.Version;
            GetMaterials(isEnemy, out var srcMaterial, out var materials);
            
            // srcMaterials is this draw's pool of cached instances; taking from it keeps the
            // elevation groups on separate materials.
            using var __srcMaterials = materials.Pool(out var srcMaterials);
            
            SpriteRange spriteRange = _spriteRange.GetValue;
			
            using var __pooler = PoolableDictionary<int, PoolableList<Node>>.Pool(out var splitMoveNodes);
            // Example: move nodes at elevations 1, 3, 1 give {1: two nodes, 3: one node}, in the
            // order of moveNodes.
            SplitByElevation(range.moveNodes, splitMoveNodes);

            foreach ((int elevation, PoolableList<Node> nodes) in splitMoveNodes)
            {
                List<Node> nodesList = nodes.List;
                Material material = GetOrCreate(srcMaterial, srcMaterials, materials);
                ComputeMaterial(material, node, elevation);
                DrawSprites(isEnemy, nodesList, range, spriteRange, material);
            }
            // Returns the pooled per-elevation lists.
            splitMoveNodes.Values.Free();
        }

        private void GetMaterials(bool isEnemy, out Material srcMaterial, out List<Material> materials)
        {
            // Enemy clones are used only when the enemy material is set, differs from the player
            // material and the entity is an enemy.
            bool changeMaterialColor = _playerMaterial != _enemyMaterial && _enemyMaterial.IsNotNull() && isEnemy;
            srcMaterial = changeMaterialColor ? _enemyMaterial : _playerMaterial;
            materials = changeMaterialColor ? EnemyMaterials : PlayerMaterials;
        }

        private static void SplitByElevation(List<Node> moveNodes, Dictionary<int, PoolableList<Node>> splitRanges)
        {
            foreach (Node node in moveNodes)
            {
                int elevation = node.Elevation();

                if (!splitRanges.TryGetValue(elevation, out var collection))
                {
                    collection = PoolableList<Node>.Pool();
                    splitRanges[elevation] = collection;
                }

                collection.List.Add(node);
            }
        }
		
        /// <summary>
        /// Every group gets its own elevation but the same character position.
        /// </summary>
        private void ComputeMaterial(Material material, Node node, int elevation)
        {
            material.SetInt(ElevationPropertyId, elevation);
            material.SetVector(SelectedCharacterPropertyId, GetVector(node));
        }

        private void DrawSprites(bool isEnemy, List<Node> nodes, UnitRange range, SpriteRange spriteRange, Material material = null)
        {
            foreach (var node in nodes)
            {
                if (!base.TryRequestNode(node))
                    continue;
                
                using NeighborsCache cache = NeighborsCache.Pool(range, node, range.moveNodes, !_splitElevation, !_splitDodge);

                if (_tileExcludes.IsNull() || !_tileExcludes.Contains(node))
                {
                    DrawSprites(isEnemy, range, node, cache, spriteRange, material);
                }
            }
        }

        private void DrawSprites(bool isEnemy, UnitRange range, Node node, NeighborsCache cache, SpriteRange spriteRange, Material material = null)
        {
            // An enemy range always gets base sprites, and a player range gets them only when
            // _playerDrawBaseRange is true; surge sprites are drawn for players only.
            if (isEnemy || _playerDrawBaseRange)
            {
                DrawRange(node, cache, spriteRange, material);
            }

            if (!isEnemy)
            {
                DrawSurge(range, node);
            }
        }

        private void DrawRange(Node node, NeighborsCache cache, SpriteRange spriteRange, Material material)
        {
            using var __sprites = PoolableList<SSprite>.Pool(out var sprites);
            spriteRange.FillSprites(cache, sprites);

            foreach (var sprite in sprites)
            {
                Draw(node, sprite.sprite, sprite.flipX, sprite.flipY, sprite.color, material);
            }
        }

        /// <summary>
        /// Picks the sprite by the surge of the node's computed path, or 0 when no path is stored;
        /// for example, a surge of 2 selects the third sprite.
        /// </summary>
        private void DrawSurge(UnitRange range, Node node)
        {
            int surge = 0;
            
            if (range.computedPaths.TryGetValue(node, out PathContext path))
            {
                surge = path.Surge;
            }

            Sprite sprite = _surgeSprites.SafeGet(surge);
            _surgeDrawer.Draw(node, sprite, _surgeColor, _surgeMaterial);
        }

        private Vector4 GetVector(Node node)
        {
            // A null node yields a zero vector.
            if (node == null)
                return default;
            return node.RoundUpAndGetCellWithElevation(Grid).ToVector4();
        }

        private Material GetOrCreate(Material source, List<Material> available, List<Material> all)
        {
            // Takes the last free instance from available, or else clones source, names the clone
            // with its index and adds it to all for later draws.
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
