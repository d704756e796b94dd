/*
 * Runs a configured list of attack post-processors in list order, each as an optional nested
 * routine, and forwards dependency loading and release to the same list.
 */
using Rentetor.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AttackPostProcess", menuName = "ValleLia/TacticMap/AttackPostProcess/AttackPostProcess")]
    public class AttackPostProcess : RentetorScriptableObject
    {
        [SerializeField] private List<AttackPostProcessor> _postProcessors;

        public IEnumerator LoadDependencies()
        {
            foreach (var postProcessor in _postProcessors)
            {
                // Loading is sequential: each processor starts loading after the previous routine
                // has finished.
                yield return postProcessor.LoadDependencies();
            }
        }

        public void ReleaseDependencies()
        {
            foreach (var postProcessor in _postProcessors)
            {
                postProcessor.ReleaseDependencies();
            }
        }

        public IEnumerator PostProcess(AttackContext attack)
        {
            foreach (var process in _postProcessors)
            {
                // Processors that report no work are skipped. The rest are yielded one after
                // another in list order.
                if (!process.GetPostProcess(attack, out var postProcess)) continue;

                yield return postProcess;
            }
        }

        public IEnumerator SafePostProcess(AttackContext attack)
        {
            // Only wraps PostProcess as a nested routine and adds no handling of its own.
            yield return PostProcess(attack);
        }
    }
}
