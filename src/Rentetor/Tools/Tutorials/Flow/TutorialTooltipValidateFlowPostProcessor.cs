/*
 * Closes the current tutorial tooltip as a flow post-process: when the factory's tooltip has all
 * its validate conditions met, it hands back the factory's validate routine; otherwise it hands
 * back none.
 */
using System.Collections;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.Tools.Tutorials.Flow
{
    /// <summary>
    /// Closes the shown tutorial tooltip once the player has done what it asks.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialTooltipValidateFlowPostProcessor", menuName = "Rentetor/Tutorials/TutorialTooltipValidateFlowPostProcessor")]
    public class TutorialTooltipValidateFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TutorialFactory _factory;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            // False with no routine when no tooltip is shown or a validate condition still fails;
            // the tooltip then stays current.
            if (!_factory.CanValidateCurrent)
            {
                postProcess = null;
                return false;
            }
            postProcess = _factory.ValidateCurrent();
            return true;
        }
    }
}
