using System;
using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// An animation handle for one facing (Orientation) of the animation; a table without that
    /// facing gives its first one.
    /// </summary>
    [Serializable]
    public abstract class OrientedAnimHandle : AnimHandle
    {
        [SerializeField] private string _orientation = "Front";

        public string Orientation
        {
            get => _orientation;
            protected set => _orientation = value;
        }

        public override OrientedMsAnimation GetOrientedAnim()
        {
            return GetAnim()?.GetOrientedAnim(_orientation, true);
        }
    }
}
