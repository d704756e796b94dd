/*
 * Base for one post-processing step. The internal methods are the entry points that the list
 * calls, and each forwards to a protected hook that subclasses override.
 */
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class AttackPostProcessor : RentetorScriptableObject
    {
        protected abstract bool PostProcess(AttackContext attack, out IEnumerator postProcess);

        internal IEnumerator LoadDependencies()
        {
            yield return LoadDependenciesImpl();
        }

        internal void ReleaseDependencies()
        {
            ReleaseDependenciesImpl();
        }

        internal bool GetPostProcess(AttackContext attack, out IEnumerator postProcess)
        {
            return PostProcess(attack, out postProcess);
        }

        /// <summary>
        /// By default there is nothing to load, and the routine ends at once.
        /// </summary>
        protected virtual IEnumerator LoadDependenciesImpl()
        {
            yield break;
        }

        protected virtual void ReleaseDependenciesImpl()
        {

        }
    }
}
