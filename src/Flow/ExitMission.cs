/*
 * Always accepts automatic activation, unconditionally.
 */
using Rentetor.Tools.FSM;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    class ExitMission : StateActivator
    {
        protected override bool TryAutomaticActivation()
        {
            return true;
        }
    }
}
