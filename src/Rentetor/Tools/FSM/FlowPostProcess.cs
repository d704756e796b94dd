using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// Ordered list of flow processors run one after another, e.g. when a room is revealed or
    /// after the boss acted.
    /// </summary>
    [CreateAssetMenu(fileName = "FlowPostProcess", menuName = "ValleLia/TacticMap/FlowPostProcess/FlowPostProcess")]
    public class FlowPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<FlowPostProcessor> _postProcessors;

        /// <summary>
        /// Loads what each processor needs, one after another, before the list first runs.
        /// </summary>
        public IEnumerator LoadDependencies()
        {
            foreach (FlowPostProcessor postProcessor in _postProcessors)
            {
                yield return postProcessor.LoadDependencies();
            }
        }

        public void ReleaseDependencies()
        {
            foreach (FlowPostProcessor postProcessor in _postProcessors)
            {
                postProcessor.ReleaseDependencies();
            }
        }

        /// <summary>
        /// Each processor is asked in turn and its routine awaited before the next one is asked;
        /// processors with nothing to do are skipped.
        /// </summary>
        public IEnumerator PostProcess()
        {
            foreach (FlowPostProcessor postProcessor in _postProcessors)
            {
                if (postProcessor.GetPostProcess(out IEnumerator postProcess))
                {
                    yield return postProcess;
                }
            }
        }
    }
}
