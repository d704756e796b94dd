using System.Collections;

namespace Rentetor.ValleLia.TacticMap
{
    // Play a drop animation
    public interface IDrop : IJump
    {
        /// <summary>
        /// Plays the drop as a coroutine.
        /// </summary>
        IEnumerator OnDrop();
    }
}
