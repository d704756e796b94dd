using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Rentetor.Tools.Extensions
{
    /// <summary>
    /// Chaining and stepping of routines (IEnumerator). Routines yielded by a routine run nested, as the engine runs
    /// them.
    /// </summary>
    public static class ExtensionsEnumerator
    {
        /// <summary>Runs the routine, then the next one; a null routine is skipped.</summary>
        public static IEnumerator Append(this IEnumerator routine, IEnumerator next)
        {
            if (routine != null)
            {
                yield return routine;
            }
            if (next != null)
            {
                yield return next;
            }
        }

        /// <summary>Runs the routine, then calls the action.</summary>
        public static IEnumerator Append(this IEnumerator routine, Action action)
        {
            if (routine != null)
            {
                yield return routine;
            }
            action?.Invoke();
        }

        /// <summary>Runs the routine to its end at once, nested routines included; its waits are skipped.</summary>
        public static void Foreach(this IEnumerator routine)
        {
            if (routine == null)
            {
                return;
            }
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                }
                else if (top.Current is IEnumerator nested && !(nested is CustomYieldInstruction))
                {
                    stack.Push(nested);
                }
            }
        }

        /// <summary>
        /// Runs as many steps of the routine (nested routines included) as fit in the given seconds of real time, then
        /// waits for the next frame, until it ends. Waits other than plain routines (seconds, coroutines, custom
        /// yield instructions) are passed on to the engine.
        /// </summary>
        public static IEnumerator ForeachTime(this IEnumerator routine, float maxDurationPerFrame)
        {
            if (routine == null)
            {
                yield break;
            }
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            var watch = Stopwatch.StartNew();
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(nested is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }
                if (current != null)
                {
                    yield return current;
                    watch.Restart();
                }
                else if (watch.Elapsed.TotalSeconds >= maxDurationPerFrame)
                {
                    yield return null;
                    watch.Restart();
                }
            }
        }
    }
}
