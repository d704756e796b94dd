using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.Characters
{
    /// <summary>
    /// One facing of an animation: the sprites shown one per tick, and the orientation they are
    /// drawn for ("Front", "Back"...). An animation with no sprites shows nothing.
    /// </summary>
    [Serializable]
    public class OrientedMsAnimation
    {
        [SerializeField] private string _name;
        [SerializeField] private string _orientation;
        [SerializeField] private List<Sprite> _sprites = new List<Sprite>();

        public OrientedMsAnimation()
        {
        }

        public OrientedMsAnimation(string name)
        {
            _name = name;
        }

        public OrientedMsAnimation(string name, string orientation)
        {
            _name = name;
            _orientation = orientation;
        }

        public string Name => _name;

        public string Orientation => _orientation;

        public List<Sprite> Sprites => _sprites;

        /// <summary>
        /// Length in ticks: one per sprite.
        /// </summary>
        public int TickDuration => _sprites.Count;

        /// <summary>
        /// The animation's name; the character views filter effect layers by it.
        /// </summary>
        public override string ToString()
        {
            return _name ?? string.Empty;
        }
    }
}
