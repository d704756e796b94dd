using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;

namespace Rentetor
{
    /// <summary>
    /// Stopping helper routines from any script, whether or not it imports the coroutine helpers.
    /// </summary>
    public static class WaitForRentetorCoroutineExtensions
    {
        /// <summary>
        /// Stops the routine if it still runs; a null or ended routine is ignored, with a warning
        /// when warnIfNotRunning is set.
        /// </summary>
        public static void SafeStopIfRunning(this WaitForRentetorCoroutine routine, bool warnIfNotRunning = false)
        {
            if (warnIfNotRunning && routine.IsNullOrStopped())
            {
                UnityEngine.Debug.LogWarning("The routine to stop is not running.");
            }
            CoroutineHelper.SafeStopIfRunning(routine);
        }

        public static void SafeStopIfRunning(this List<WaitForRentetorCoroutine> routines)
        {
            if (routines == null)
            {
                return;
            }
            foreach (var routine in routines)
            {
                CoroutineHelper.SafeStopIfRunning(routine);
            }
        }
    }
}
