/*
 * Wraps a FlowPostProcessor so that any flow post-process can run as a path post-processor after a
 * unit moves.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.FSM;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "GenericPathPostProcessor", menuName = "ValleLia/TacticMap/PathPostProcess/GenericPathPostProcessor")]
    internal class GenericPathPostProcessor : PathPostProcessor
    {
        [SerializeField] private FlowPostProcessor _postProcessor;
        
        // PathPostProcessor Methods -------------------------------

        protected override bool PostProcess(PathContext path, out IEnumerator postProcess)
        {
            // The path is ignored, so whether a coroutine is produced depends only on the flow
            // post-processor.
            return _postProcessor.GetPostProcess(out postProcess);
        }
    }
}
