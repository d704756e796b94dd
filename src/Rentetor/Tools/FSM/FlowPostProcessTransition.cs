using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// A transition that runs a list of flow processors, e.g. the steps of a turn's start or end between the state
    /// the flow leaves and the one it enters. The list's dependencies load while the component starts and are released
    /// with it.
    /// </summary>
    public class FlowPostProcessTransition : TransitionView
    {
        [SerializeField] private FlowPostProcess _postProcess;

        private IEnumerator Start()
        {
            yield return _postProcess.LoadDependencies();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _postProcess.ReleaseDependencies();
        }

        protected override IEnumerator GetRun()
        {
            return _postProcess.PostProcess();
        }
    }
}
