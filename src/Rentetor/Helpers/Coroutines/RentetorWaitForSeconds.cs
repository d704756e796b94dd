using UnityEngine;

namespace Rentetor.Helpers.Coroutines
{
    /// <summary>
    /// Waits the given seconds of game time (scaled time, so a faster time scale shortens the wait).
    /// </summary>
    public sealed class RentetorWaitForSeconds : CustomYieldInstruction
    {
        private readonly float _until;

        public RentetorWaitForSeconds(float seconds)
        {
            _until = Time.time + seconds;
        }

        public override bool keepWaiting => Time.time < _until;
    }
}
