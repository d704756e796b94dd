/*
 * A prop whose use does no work itself. Run ignores the context and yields the post processor's
 * routine, passing the antenna as the argument.
 */
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class CommunicationsAntenna : PropModule, IInteractible
    {
        private CommunicationsAntennaPostProcessor _postProcessor;

        public CommunicationsAntenna(CommunicationsAntennaPostProcessor postProcessor)
        {
            _postProcessor = postProcessor;
        }

        public IEnumerator Run(InteractibleContext context)
        {
            yield return _postProcessor.PostProcess(this);
        }
    }
}
