/*
 * Previews the sarcophagus attacks that each path would trigger. For each path, the post-processor
 * returns the triggered sarcophagi together with a direction map and a node map. Each sarcophagus
 * found in both maps gets an attack preview, and clearing the view clears those previews.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class SarcophagusPathPreview : BasePathView
    {
        [SerializeField] private SarcophagusPathPostProcessor _pathPostProcessor;
        [SerializeField] private SarcophagusAttackPreview _attackPreview;
        
        protected override void DrawPath(List<PathContext> paths)
        {
            foreach (var path in paths)
            {
                using(var triggeredSarcophagi = _pathPostProcessor.GetTriggeredSarcophagi(path, out var dictDirection, out var dictNode))
                {
                    foreach (var sarcophagi in triggeredSarcophagi.List)
                    {
                        // A sarcophagus missing from either map is skipped.
                        if (dictDirection.Dictionary.TryGetValue(sarcophagi, out var direction) && dictNode.Dictionary.TryGetValue(sarcophagi, out var node))
                        {
                            _attackPreview.SetUpPreview(sarcophagi, node, direction, true);
                        }
                    }

                    // The two maps are freed explicitly here, because the using statement disposes
                    // only the returned list object.
                    dictDirection.Free();
                    dictNode.Free();
                }
            }
        }
        
        protected override void OnClear()
        {
            _attackPreview.ClearPath();
        }
    }
}
