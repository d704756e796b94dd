/*
 * Runs the configured path post-processors in list order after a move, skipping any that have
 * nothing to do.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "PathPostProcess", menuName = "ValleLia/TacticMap/PathPostProcess/PathPostProcess")]
    public class PathPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<PathPostProcessor> _postProcessors;
        public IEnumerator PostProcess(PathContext path)
        {
            foreach (var postProcessor in _postProcessors)
            {
                // Each processor is asked only after the previous processor's coroutine has
                // finished, so it sees the state those effects left.
                if(postProcessor.GetPostProcess(path, out var ie))
                {
                    yield return ie;
                }
            }
        }
        public IEnumerator SafePostProcess(PathContext path)
        {
            yield return PostProcess(path);
        }
    }
}
