using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// A named animation of an animations table, with one OrientedMsAnimation per facing it was
    /// drawn for.
    /// </summary>
    [Serializable]
    public class MsAnimation
    {
        [SerializeField] private string _name;
        [SerializeField] private List<OrientedMsAnimation> _orientedAnims = new List<OrientedMsAnimation>();

        public MsAnimation()
        {
        }

        public MsAnimation(string name)
        {
            _name = name;
        }

        public string Name => _name;

        public List<OrientedMsAnimation> OrientedAnims => _orientedAnims;

        /// <summary>
        /// The facing whose orientation matches, ignoring case. Without a match (or without an
        /// orientation), fallback gives the first facing, otherwise null.
        /// </summary>
        public OrientedMsAnimation GetOrientedAnim(string orientation = null, bool fallback = true)
        {
            foreach (OrientedMsAnimation anim in _orientedAnims)
            {
                if (anim != null && string.Equals(anim.Orientation, orientation, StringComparison.OrdinalIgnoreCase))
                {
                    return anim;
                }
            }

            return fallback && _orientedAnims.Count > 0 ? _orientedAnims[0] : null;
        }

        public override string ToString()
        {
            return _name ?? string.Empty;
        }
    }
}
