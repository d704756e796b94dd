/*
 * Shows flame previews along paths: each path in the list goes to the flame processor's
 * TryPreview, and clearing the view clears that processor's preview.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/" + nameof(TacticMap) + "/View/PathFlameView")]
    class PathFlameView : BasePathView
    {
        [SerializeField]
        private FlameFlowPostProcessor _flameProcessor;
        protected override void DrawPath(List<PathContext> paths)
        {
            foreach (PathContext path in paths)
                _flameProcessor.TryPreview(path);
        }

        protected override void OnClear()
        {
            _flameProcessor.ClearPreview();
        }
    }
}
