/*
 * Contract for an interactible whose effect runs as a coroutine.
 */
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public interface IInteractible
    {
        IEnumerator Run(InteractibleContext context);
    }
}
