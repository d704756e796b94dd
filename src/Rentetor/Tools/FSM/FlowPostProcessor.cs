using System.Collections;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// Base of the steps the tactic map's flow runs at its turning points (turn start and end,
    /// room reveal, mission end, after a path or an attack). Subclasses return false when there is
    /// nothing to run, and otherwise a routine in postProcess.
    /// </summary>
    public abstract class FlowPostProcessor : RentetorScriptableObject
    {
        protected abstract bool PostProcess(out IEnumerator postProcess);

        internal bool GetPostProcess(out IEnumerator postProcess)
        {
            return PostProcess(out postProcess);
        }

        /// <summary>
        /// Loads what the processor needs before it runs; the extra enumerator layer lets the
        /// caller yield on it even when the override does nothing.
        /// </summary>
        internal IEnumerator LoadDependencies()
        {
            yield return LoadDependenciesImpl();
        }

        internal void ReleaseDependencies()
        {
            ReleaseDependenciesImpl();
        }

        protected virtual IEnumerator LoadDependenciesImpl()
        {
            yield break;
        }

        protected virtual void ReleaseDependenciesImpl()
        {
        }
    }
}
