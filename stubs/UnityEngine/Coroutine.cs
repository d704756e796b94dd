// Stand-in for the engine's coroutine types: Coroutine, the yield instructions and CustomYieldInstruction.
// EngineLoop resumes them; see EngineLoop.Advance for what each yielded value waits for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            Stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Routine { get; }
        internal Stack<IEnumerator> Stack { get; } = new Stack<IEnumerator>();
        internal bool Done { get; set; }
        internal float ResumeTime { get; set; } = float.NegativeInfinity;
        internal Coroutine WaitingFor { get; set; }
        internal bool WaitingForEndOfFrame { get; set; }
        internal int ResumeFrame { get; set; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitUntil(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => !_predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;

        public WaitWhile(Func<bool> predicate)
        {
            _predicate = predicate;
        }

        public override bool keepWaiting => _predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        public WaitForSecondsRealtime(float time)
        {
            _until = Time.unscaledTime + time;
        }

        public override bool keepWaiting => Time.unscaledTime < _until;
    }
}
