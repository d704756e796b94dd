/*
 * Flame contract: a turn-over check, adding turns, and a timed deactivation coroutine.
 */
using System.Collections;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public interface IFlame
    {
        bool IsTurnOver();
        void AddTurn(int value);
        IEnumerator Deactivate(float duration);
    }
}
