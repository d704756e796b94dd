using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.Helpers.Coroutines
{
    /// <summary>
    /// A routine run by CoroutineHelper. Yielding it waits until the routine has ended or was stopped; Dispose stops
    /// it if it still runs.
    /// </summary>
    public sealed class WaitForRentetorCoroutine : CustomYieldInstruction, IDisposable
    {
        private Coroutine _coroutine;

        internal WaitForRentetorCoroutine()
        {
            IsRunning = true;
        }

        public bool IsRunning { get; private set; }

        public override bool keepWaiting => IsRunning;

        /// <summary>Runs the routine, then marks this wait as ended.</summary>
        internal IEnumerator Run(IEnumerator routine)
        {
            yield return routine;
            End();
        }

        internal void Attach(Coroutine coroutine)
        {
            _coroutine = IsRunning ? coroutine : null;
        }

        public void Stop()
        {
            if (!IsRunning)
            {
                return;
            }
            var coroutine = _coroutine;
            End();
            CoroutineHelper.StopRunner(coroutine);
        }

        public void Dispose() => Stop();

        private void End()
        {
            IsRunning = false;
            _coroutine = null;
            CoroutineHelper.Forget(this);
        }
    }
}
