/*
 * Counts down a limited-time status on every map agent by one each time it runs. When the count
 * reaches zero or below, it plays a demummify sequence for that agent. For example, a timer of 1
 * becomes 0, is written back and triggers Demummify. Agents are processed one after another.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "MummyConsumeStatusFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/MummyConsumeStatusFlowPostProcessor")]
    public class MummyConsumeStatusFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private Status _status;
        [SerializeField] private MummyAttackPostProcessor _mummy;
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = PostProcess();
            return true;
        }

        private IEnumerator PostProcess()
        {
            foreach (CharacterInstance agent in _flow.TacticMap.Agents)
            {
                if (agent.TryGetStatus(_status, out int timer))
                {
                    timer--;
                    // The decremented value is stored even when it hits zero, before Demummify
                    // runs.
                    agent.OverrideLimitedTimeStatus(_status, timer);
                    if (timer <= 0)
                    {
                        yield return Demummify(agent);
                    }
                }
            }
        }

        private IEnumerator Demummify(CharacterInstance agent)
        {
            yield return _flow.FocusNode(agent.CurrentNode);
            _mummy.MummyFx(agent, out WaitForRentetorCoroutine fx, out WaitForRentetorCoroutine fxUL);
            // The view's animation reset starts two frames after MummyFx launches the effects.
            yield return Tick.WaitForFrames(2);
            yield return agent.View.ResetAnimation(agent.CurrentDirection);
            agent.EquipFirstValidWeapon();
            // The effects from MummyFx run alongside the reset and the weapon equip, and they are
            // awaited only at the end.
            yield return fx;
            yield return fxUL;
        }
    }
}
