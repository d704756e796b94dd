/*
 * Each run advances every nanites cloud's turn counter by one and starts its TryDeactivate
 * routine. All routines run concurrently, and the step ends when every one has finished.
 * PostProcess always returns true.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "NanitesCloudDeactivateFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/NanitesCloudDeactivateFlowPostProcessor")]
    internal class NanitesCloudDeactivateFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = Run();
            return true;
        }
        
        private IEnumerator Run()
        {
            // Both pooled lists stay alive until every deactivation routine has completed.
            using (_flow.TacticMap.PoolPropModules(out System.Collections.Generic.List<NanitesCloud> envInteractors))
            using (PoolableList<WaitForRentetorCoroutine>.Pool(out System.Collections.Generic.List<WaitForRentetorCoroutine> routines))
            {
                foreach (NanitesCloud envInteractorPropModule in envInteractors)
                {
                    envInteractorPropModule.AddTurn(1);
                    CoroutineHelper.StartAndAddRoutine(envInteractorPropModule.TryDeactivate(), routines);
                }
                yield return CoroutineHelper.WaitForRoutines(routines);
            }
        }
    }
}
