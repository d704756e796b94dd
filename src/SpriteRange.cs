/*
 * Holds sprite rules, each pairing a neighbor test with sprites. A range collects the sprites of
 * every rule whose test passes for a node's neighbor cache.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [Serializable]
    internal class SSprite
    {
        public Sprite sprite;
        public Color color;
        public bool flipX;
        public bool flipY;
    }
    
    [Serializable]
    internal class SpriteRule
    {
        //  CONSTRUCTORS  //
        public SpriteRule(List<SSprite> sSprites, NeighborRule rule)
        {
            _rule = rule;
            // The list is copied into an array, so later changes to the passed list leave the rule
            // alone, but the sprite objects themselves are shared.
            _sprites = sSprites.ToArray();
        }

        //  FIELDS  //
        [SerializeField] private NeighborRule _rule;
        [SerializeField] private SSprite[] _sprites;
        
        //  METHODS  //
        public bool TryRule(NeighborsCache cache)
        {
            return _rule.TryRule(cache);
        }

        public void FillSprites(List<SSprite> sprites)
        {
            // Adds references rather than copies, so a caller that changes the added sprites also
            // changes this rule's sprites.
            sprites.AddRange(_sprites);
        }
    }

    [Serializable]
    internal class SpriteRange
    {
        //  CONSTRUCTOR  //
        public SpriteRange(List<SpriteRule> rules)
        {
            _rules = rules;
        }
        
        //  FIELD  //
        [SerializeField] private List<SpriteRule> _rules;
        
        //  PROPERTIES  //
        public List<SpriteRule> Rules => _rules;

        //  METHODS  //
        public void FillSprites(NeighborsCache cache, List<SSprite> sprites)
        {
            foreach (SpriteRule rule in _rules)
            {
                // Matching rules stack in list order. For example, if the first and third rules
                // match, their sprites are added one after the other; if no rule matches, nothing
                // is added.
                if (rule.TryRule(cache)) rule.FillSprites(sprites);
            }
        }
    }
}
