/*
 * Base for path post-processors: GetPostProcess exposes the subclass's decision on whether a move
 * needs a follow-up coroutine.
 */
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public abstract class PathPostProcessor : RentetorScriptableObject
    {
        protected abstract bool PostProcess(PathContext path, out IEnumerator postProcess);
        internal bool GetPostProcess(PathContext path, out IEnumerator postProcess)
        {
            return PostProcess(path, out postProcess);
        }
    }
}
