using System;
using UnityEngine;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// One engine layer picked in the inspector.
    /// </summary>
    [Serializable]
    public class LayerReference
    {
        [SerializeField] private int _layer;

        public int Layer => _layer;
    }
}
