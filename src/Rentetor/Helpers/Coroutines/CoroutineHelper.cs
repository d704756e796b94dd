using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Helpers.Coroutines
{
    /// <summary>
    /// Runs routines outside of any scene object, on a hidden runner that survives scene loads, and waits on them.
    /// </summary>
    public static class CoroutineHelper
    {
        private static readonly List<WaitForRentetorCoroutine> Running = new List<WaitForRentetorCoroutine>();
        private static Runner _runner;

        /// <summary>An empty routine: yielding it does not wait.</summary>
        public static IEnumerator NoWait => Empty();

        /// <summary>A routine that waits one frame.</summary>
        public static IEnumerator Null => OneFrame();

        private static Runner RunnerInstance
        {
            get
            {
                if (_runner == null)
                {
                    // A destroyed runner took its routines with it: their waits end.
                    Stop();
                    var host = new GameObject(nameof(CoroutineHelper));
                    Object.DontDestroyOnLoad(host);
                    _runner = host.AddComponent<Runner>();
                }
                return _runner;
            }
        }

        /// <summary>
        /// Starts the routine (it runs up to its first wait at once) and returns what to yield to wait for its end.
        /// A null routine gives an already ended wait.
        /// </summary>
        public static WaitForRentetorCoroutine StartCoroutine(this IEnumerator routine)
        {
            var wait = new WaitForRentetorCoroutine();
            if (routine == null)
            {
                wait.Stop();
                return wait;
            }
            var runner = RunnerInstance;
            Running.Add(wait);
            wait.Attach(runner.StartCoroutine(wait.Run(routine)));
            return wait;
        }

        /// <summary>StartCoroutine, for callers that keep the wait (often in a using block that stops it).</summary>
        public static WaitForRentetorCoroutine StartAndWait(this IEnumerator routine) => StartCoroutine(routine);

        /// <summary>Starts the routine without keeping anything to wait on.</summary>
        public static void Start(IEnumerator routine) => StartCoroutine(routine);

        /// <summary>Starts the routine, adds it to routines and returns it.</summary>
        public static WaitForRentetorCoroutine StartAndAddRoutine(this IEnumerator routine, List<WaitForRentetorCoroutine> routines)
        {
            WaitForRentetorCoroutine started = StartCoroutine(routine);
            routines.Add(started);
            return started;
        }

        public static void StartAndAddRoutine(this List<WaitForRentetorCoroutine> routines, IEnumerator routine)
        {
            routines.Add(StartCoroutine(routine));
        }

        /// <summary>Waits until every routine of the list has ended.</summary>
        public static IEnumerator WaitForRoutines(this List<WaitForRentetorCoroutine> routines)
        {
            for (var i = 0; i < routines.Count; i++)
            {
                while (routines[i] != null && routines[i].IsRunning)
                {
                    yield return null;
                }
            }
        }

        public static bool IsNullOrStopped(this WaitForRentetorCoroutine routine) => routine == null || !routine.IsRunning;

        /// <summary>Stops the routine if it still runs; a null routine is ignored.</summary>
        public static void SafeStopIfRunning(WaitForRentetorCoroutine routine)
        {
            routine?.Stop();
        }

        /// <summary>Stops every routine the helper runs.</summary>
        public static void Stop()
        {
            foreach (var routine in Running.ToArray())
            {
                routine.Stop();
            }
        }

        internal static void StopRunner(Coroutine coroutine)
        {
            if (coroutine != null && _runner != null)
            {
                _runner.StopCoroutine(coroutine);
            }
        }

        internal static void Forget(WaitForRentetorCoroutine routine) => Running.Remove(routine);

        private static IEnumerator Empty()
        {
            yield break;
        }

        private static IEnumerator OneFrame()
        {
            yield return null;
        }

        /// <summary>The hidden behaviour the routines run on.</summary>
        private sealed class Runner : MonoBehaviour
        {
        }
    }
}
