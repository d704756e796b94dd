using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    /// <summary>
    /// A special action post processor is a way to apply effect after the execution of a special action effect.
    /// </summary>
    public abstract class SpecialActionPostProcessor : RentetorScriptableObject
    {
        /// <summary>
        /// Returns whether this processor has anything to run for the context; postProcess is the
        /// coroutine to run when it returns true.
        /// </summary>
        protected abstract bool PostProcess(SAContext context, out IEnumerator postProcess);

        /// <summary>
        /// Internal entry point so callers outside subclasses can reach the protected PostProcess.
        /// </summary>
        internal bool GetPostProcess(SAContext context, out IEnumerator postProcess)
        {
            return PostProcess(context, out postProcess);
        }
    }
}
