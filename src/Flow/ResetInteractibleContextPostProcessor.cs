/*
 * Resets the referenced interactible context as a flow post-process step. PostProcess always
 * returns true, and the reset runs when ResetContext is called to build postProcess, before any
 * enumeration. A missing reference or object is skipped.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(
        fileName = "ResetInteractibleContextPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ResetInteractibleContextPostProcessor")]
    internal class ResetInteractibleContextPostProcessor : FlowPostProcessor
    {
        [SerializeField] private InteractibleContextReference _context;

        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = ResetContext();
            return true;
        }

        private IEnumerator ResetContext()
        {
            _context?.Object?.Reset();
            
            return null;
        }
    }
}
