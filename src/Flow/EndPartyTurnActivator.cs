/*
 * Always reports that automatic activation succeeds, with no condition checked.
 */
using Rentetor.Tools.FSM;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class EndPartyTurnActivator : StateActivator
    {
        protected override bool TryAutomaticActivation()
        {
            return true;
        }
    }
}
