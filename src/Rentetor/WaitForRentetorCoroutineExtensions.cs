using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;

namespace Rentetor
{
    /// <summary>
    /// Stopping helper routines from any script, whether or not it imports the coroutine helpers.
    /// </summary>
    public static class WaitForRentetorCoroutineExtensions
    {
        /// <summary>Stops the routine if it still runs; a null routine is ignored.</summary>
        public static void SafeStopIfRunning(this WaitForRentetorCoroutine routine) => CoroutineHelper.SafeStopIfRunning(routine);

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
