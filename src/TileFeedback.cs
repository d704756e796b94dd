/*
 * Shows a pooled marker on one map tile: a sprite, optionally animated, tinted with a capped alpha
 * and sorted just above the tile it marks. SetNode places it in the map's sorting order, falling
 * back to the layer and order cached in Awake, and pushes virtual elevation values to two value
 * targets. ResetElement restores renderer, animation, name and those targets for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine.Rendering;

namespace Rentetor.ValleLia.TacticMap
{
    internal class TileFeedback : MonoBehaviour, IPoolable
    {
        //=====Fields=====
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private SortingGroup _sortingGroup;

        [SerializeField] private AnimSprite _animplayer;
        [SerializeField] private TacticMapFlowManager _flow;


        /// <summary>
        /// This is the upper bound for the tint alpha: with 0.2, a color with alpha 1 is drawn at
        /// 0.2, while alpha 0.1 stays 0.1.
        /// </summary>
        [SerializeField] float _alpha = .2f;

        [SerializeField] bool _overrideSorting = true;
        [SerializeField] int _overrideSortingOffset = 10;

        [SerializeField] bool _computeVirtualElevation;
        [SerializeField] private BoolTarget _isVirtual;
        [SerializeField] private IntTarget _virtualDeltaElevation;
        [SerializeField] private SortingGroup _virtualBaseSorting;

        private Material _material;
        private string _defaultLayer;
        private int _defaultOrder;
        private string _baseName;


        //=====Properties=====
        internal Vector3Int Coordinates { get; private set; }

        //=====Methods=====
        void Awake()
        {
            // The initial sorting and shared material are cached before any override, so SetNode
            // and ResetElement can restore them.
            _defaultLayer = _renderer.sortingLayerName;
            _defaultOrder = _renderer.sortingOrder;
            _material = _renderer.sharedMaterial;
        }

        internal void SetMaterial(Material material)
        {
            // ResetElement later puts back the shared material cached in Awake.
            _renderer.material = material;
        }

        internal void SetColor(Color color)
        {
            float alpha = Mathf.Min(color.a, _alpha);
            _renderer.color = color.SetAlpha(alpha);
        }

        internal void SetSprite(Sprite sprite, bool flipX, bool flipY)
        {
            // The animation player is switched off so it cannot replace the static sprite.
            if (_animplayer != null)
                _animplayer.enabled = false;

            _renderer.sprite = sprite;
            _renderer.flipX = flipX;
            _renderer.flipY = flipY;
        }

        internal void SetSpriteSheet(List<Sprite> sprites, bool flipX, bool flipY)
        {
            // The static sprite is cleared and the animation player supplies the frames; without a
            // player the renderer stays empty.
            _renderer.sprite = null;
            _renderer.flipX = flipX;
            _renderer.flipY = flipY;

            if (_animplayer != null)
            {
                _animplayer.SetSpriteSheet(sprites);
                _animplayer.SafeSetEnabled(true);
            }
        }

        internal void SetNode(Node node)
        {
            Coordinates = node.Coordinates;

            TacticMapGraph tacticMap = _flow?.TacticMap;
            // With overriding on and a map available, the renderer and sorting group sit just
            // above the node: a node at order 5 with an offset of 10 ends up at 15.
            if (_overrideSorting && tacticMap != null && tacticMap.TryGetSorting(node, true, out string layer, out int order))
            {
                _renderer.SetSorting(layer, order + _overrideSortingOffset);
                _sortingGroup.SetSorting(layer, order + _overrideSortingOffset);
            }
            else
            {
                _renderer.SetSorting(_defaultLayer, _defaultOrder);
                _sortingGroup.SetSorting(_defaultLayer, _defaultOrder);
            }

            int virtualDeltaElevation = 0;
            Node virtualBaseNode = null;
            // Virtual elevation is queried only when enabled and a map exists; otherwise the delta
            // stays 0 and the base node stays null.
            bool isVirtual = _computeVirtualElevation && tacticMap != null && tacticMap.TryGetVirtualDeltaElevation(node, out virtualDeltaElevation, out virtualBaseNode);
            // The base sorting group follows the virtual base node's sorting plus the same offset;
            // if any condition fails, it falls back to the cached defaults when the group is
            // assigned.
            if (_overrideSorting && isVirtual && _virtualBaseSorting.IsNotNull() && virtualBaseNode != null && tacticMap.TryGetSorting(virtualBaseNode, true, out string virtualLayer, out int virtualOrder))
            {
                _virtualBaseSorting.SetSorting(virtualLayer, virtualOrder + _overrideSortingOffset);
            }
            else if (_virtualBaseSorting.IsNotNull())
            {
                _virtualBaseSorting.SetSorting(_defaultLayer, _defaultOrder);
            }

            _isVirtual.SafeSetValueIfChange(isVirtual);
            _virtualDeltaElevation.SafeSetValueIfChange(virtualDeltaElevation);


        }

        public void Prepare()
        {
            // The first name seen is kept so that ResetElement can restore it.
            if (_baseName.IsNullOrEmpty())
                _baseName = name;
        }

        public void ResetElement()
        {
            if (!_baseName.IsNullOrEmpty())
                name = _baseName;

            // The marker stays fully transparent until the next SetColor.
            _renderer.color = new Color(0, 0, 0, 0);
            _renderer.flipX = false;
            _renderer.flipY = false;
            _renderer.sharedMaterial = _material;

            if (_animplayer != null)
            {
                _animplayer.SetSpriteSheet(null);
                _animplayer.SafeSetEnabled(false);
            }

            _isVirtual.SafeSetValueIfChange(false);
            _virtualDeltaElevation.SafeSetValueIfChange(0);
        }
    }
}
