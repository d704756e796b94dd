using System;
using System.Collections;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// One effect to play: the animation of the fx table (animName), where and how it is drawn.
    /// Pooled: FxHandle.Get and StaticPooler hand one out, Dispose gives it back. FxPlayer reads it
    /// when the effect starts, so it can be given back while the effect plays.
    /// </summary>
    public class FxConfig : IPoolable, IDisposable
    {
        public string animName;
        public Vector3 worldPos;
        public bool flip;
        public string sortingLayer;
        public int sortingOrder;
        /// <summary>
        /// Transform the effect follows, none when null.
        /// </summary>
        public Transform parent;
        /// <summary>
        /// Game object layer of the effect (previews use their own layer to be hidden).
        /// </summary>
        public int layer;

        public IEnumerator Play()
        {
            return FxPlayer.Play(this);
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            animName = null;
            worldPos = Vector3.zero;
            flip = false;
            sortingLayer = null;
            sortingOrder = 0;
            parent = null;
            layer = 0;
        }

        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
