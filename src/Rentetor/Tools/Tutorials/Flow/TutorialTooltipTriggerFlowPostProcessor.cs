/*
 * Flow post-step that gives the flow the factory's ShowNext coroutine, which moves the first
 * pending tooltip into Current and tells the factory's views.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Flow
{
    /// <summary>
    /// Shows the next queued tutorial tooltip when none is shown.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialTooltipTriggerFlowPostProcessor", menuName = "Rentetor/Tutorials/TutorialTooltipTriggerFlowPostProcessor")]
    public class TutorialTooltipTriggerFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TutorialFactory _factory;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            if (!_factory.CanShowNext)
            {
                postProcess = null;
                // Nothing to run: a tooltip is already shown, or none is pending.
                return false;
            }
            postProcess = _factory.ShowNext();
            return true;
        }
    }
}
