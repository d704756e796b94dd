/*
 * Runs a serialized list of post-processors in order for a special action context. Each
 * processor's coroutine is yielded in turn, so the next one starts only after the previous one
 * finishes. Processors that return false supply nothing and are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SpecialActionPostProcess",
        menuName = "ValleLia/TacticMap/SpecialActionPostProcess/SpecialActionPostProcess")]
    public class SpecialActionPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<SpecialActionPostProcessor> _postProcessors;

        public IEnumerator PostProcess(SAContext context)
        {
            foreach (SpecialActionPostProcessor postProcessor in _postProcessors)
            {
                if (postProcessor.GetPostProcess(context, out IEnumerator postProcess))
                {
                    yield return postProcess;
                }
            }
        }
        
    }
}
