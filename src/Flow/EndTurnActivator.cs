/*
 * Declines automatic activation in every case: TryAutomaticActivation returns false and nothing
 * else is overridden.
 */
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class EndTurnActivator : StateActivator
    {
        
        
        protected override bool TryAutomaticActivation()
        {
            return false;
        }
    }
}
