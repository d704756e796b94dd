/*
 * Picks the sprite sheet for an animated sprite on each node range setup: one list when the
 * range's first node is a final exit of the tactic map, the other list otherwise.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class ExitZoneTypeUiAnim : NodeRangeUIView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AnimSprite _anim;
        [SerializeField] private List<Sprite> _exit;
        [SerializeField] private List<Sprite> _go;

        protected override void SetUp(NodeRange instance)
        {
            // With no animator assigned there is nothing to change.
            if (_anim == null) return;
            
            // SafeGet(0) reads the range's first node, and only that node decides the choice.
            var sprites = _flow.TacticMap.IsFinalExit(instance.SafeGet(0)) ? _exit : _go;
            _anim.SetSpriteSheet(sprites);
        }
    }
}
