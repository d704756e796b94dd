/*
 * Counts down the statuses in _statuses by one for every character in the player and enemy
 * parties. CanRun first checks whether any character has one of those statuses. Only then does Run
 * do the decrement. Run contains no yield, so the work happens immediately inside PostProcess and
 * postProcess ends up null.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "ConsumeStatusesFlowPostProcessor", menuName = "ValleLia/TacticMap/FlowPostProcess/ConsumeStatusesFlowPostProcessor")]
    internal class ConsumeStatusesFlowPostProcessor : FlowPostProcessor
    {

        [SerializeField]
        private CharacterParty _playerParty;
        [SerializeField]
        private CharacterParty _enemyParty;
        [SerializeField]
        private List<Status> _statuses;
        protected override bool PostProcess(out IEnumerator postProcess)
        {
            postProcess = null;
            // The scan in CanRun avoids walking both parties again for the update when no listed
            // status is present.
            if (CanRun())
            {
                postProcess = Run();
            }

            return false; // doesn't block anything 
        }


        /// <summary>
        /// Fills a pooled list with both parties' instances using AddRangeNotNullNoDuplicate. The
        /// caller must dispose the returned handle to give the list back to the pool.
        /// </summary>
        private PoolableList<CharacterInstance> PoolAgents(out List<CharacterInstance> agents)
        {
            PoolableList<CharacterInstance> list = PoolableList<CharacterInstance>.Pool(out agents);
            agents.AddRangeNotNullNoDuplicate(_playerParty.AllInstances);
            agents.AddRangeNotNullNoDuplicate(_enemyParty.AllInstances);


            return list;
        }

        private bool CanRun()
        {
            using (PoolableList<CharacterInstance> list = PoolAgents(out var agents))
            {
                foreach (CharacterInstance agent in agents)
                {
                    foreach (Status client in _statuses)
                    {
                        if (agent.TryGetStatus(client, out int status))
                        {
                            // Returns on the first match. The using block still returns the pooled
                            // list on this early exit.
                            return true;
                        }
                    }
                }
            }



            return false;
        }

        private IEnumerator Run()
        {
            using (PoolableList<CharacterInstance> list = PoolAgents(out var agents))
            {
                foreach (CharacterInstance agent in agents)
                {
                    foreach (Status client in _statuses)
                    {
                        if (agent.TryGetStatus(client, out int status))
                        {
                            // For example, a status with 3 turns left is overridden to 2.
                            status--;
                            agent.OverrideLimitedTimeStatus(client, status);
                        }
                    }
                }
            }


            // No yield appears in this method, so it is an ordinary call. It has finished the
            // decrements by the time it returns null.
            return null;
        }
    }
}
