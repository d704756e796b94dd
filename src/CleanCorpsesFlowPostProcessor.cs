/*
 * Hides and finishes corpses that can no longer be revived. PostProcess gathers every map agent
 * that is a corpse and that the revive computer rejects, placing them in a pooled list. When none
 * are found, the list is freed at once and the flow has nothing to wait for. Otherwise the
 * coroutine takes ownership of the list. It starts a hide-then-die routine for every collected
 * corpse at the same time, waits for all of them, and frees the list afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Damage;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.Extensions;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "CleanCorpsesFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/CleanCorpsesFlowPostProcessor")]
    internal class CleanCorpsesFlowPostProcessor : FlowPostProcessor
    {
        [SerializeField]
        private TacticMapFlowManager _flow;

        [SerializeField]
        private CanReviveComputer _canReviveComputer;

        protected override bool PostProcess(out IEnumerator postProcess)
        {

            // This pooled list is freed in one of two places: right here when it stays empty, or
            // at the end of the coroutine.
            var toHideList = PoolableList<CharacterInstance>.Pool();
            foreach (var character in _flow.TacticMap.Agents)
            {
                // Corpses that the revive computer can still bring back are left on the map for a
                // later revive step.
                if (character.IsCorpse() && !_canReviveComputer.CanRevive(character))
                {
                    toHideList.List.Add(character);
                }
            }

            if (toHideList.List.IsNullOrEmpty())
            {
                toHideList.Free();
                postProcess = null;
                return false;
            }

            postProcess = PostProcess(toHideList);
            return true;
        }


        private IEnumerator PostProcess(PoolableList<CharacterInstance> toHideList)
        {
            // The using block returns the fades list to the pool once the coroutine leaves it.
            using (PoolableList<WaitForRentetorCoroutine> fades = PoolableList<WaitForRentetorCoroutine>.Pool())
            {

                foreach (CharacterInstance character in toHideList.List)
                {
                    // hide sprite and die
                    var co = CoroutineHelper.StartCoroutine(character.HideDead().Append(character.Die()));
                    // Routines are started and stored rather than yielded one by one, so all
                    // corpses fade together.
                    fades.List.Add(co);
                }

                yield return CoroutineHelper.WaitForRoutines(fades.List);

                // The corpse list is only freed after every fade and death has finished.
                toHideList.Free();
            }
        }
    }
}
