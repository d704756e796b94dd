using System;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// A serialized effect: an animation of the fx table with its default sorting. Get makes the
    /// FxConfig to play it at a position.
    /// </summary>
    [Serializable]
    public class FxHandle
    {
        [SerializeField] private string _anim = "";
        [SerializeField] private string _sortingLayer = "";
        [SerializeField] private int _sortingOrder;

        public string AnimName => _anim;

        public bool IsValid => !string.IsNullOrEmpty(_anim);

        /// <summary>
        /// A pooled config for this effect at position. order is added to the handle's sorting
        /// order; an empty layer keeps the handle's sorting layer; hideLayer is the game object
        /// layer of the effect.
        /// </summary>
        public FxConfig Get(Vector3 position, bool flip = false, int order = 0, string layer = null, Transform parent = null, int hideLayer = 0)
        {
            FxConfig config = StaticPooler<FxConfig>.Get();
            config.animName = _anim;
            config.worldPos = position;
            config.flip = flip;
            config.sortingLayer = string.IsNullOrEmpty(layer) ? _sortingLayer : layer;
            config.sortingOrder = _sortingOrder + order;
            config.parent = parent;
            config.layer = hideLayer;
            return config;
        }
    }
}
