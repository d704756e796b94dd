using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools.Inputs;
using UnityEngine;

namespace Rentetor.Tools.FSM
{
    /// <summary>
    /// Lets the player fast-forward a routine: while the routine runs, holding the skip input speeds up game time;
    /// the time scale is put back when the routine ends.
    /// </summary>
    public class SkipTime : RentetorScriptableObject
    {
        [SerializeField] private InputActionValueRef _skipAction;
        [SerializeField] private float _skipTimeScale = 4f;

        /// <summary>
        /// Runs the routine (nested routines included; a wait such as a running helper routine is followed frame
        /// by frame) and applies the skip input on every frame it takes.
        /// </summary>
        public IEnumerator Run(IEnumerator routine)
        {
            var normalTimeScale = Time.timeScale;
            _skipAction.SafeGetOrDefault()?.Enable();
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (top is CustomYieldInstruction wait)
                {
                    if (!wait.keepWaiting)
                    {
                        stack.Pop();
                        continue;
                    }
                    Apply(normalTimeScale);
                    yield return null;
                    continue;
                }
                if (!top.MoveNext())
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                Apply(normalTimeScale);
                yield return top.Current;
            }
            Time.timeScale = normalTimeScale;
        }

        private void Apply(float normalTimeScale)
        {
            Time.timeScale = _skipAction.SafeIsActiveControlValid() ? _skipTimeScale : normalTimeScale;
        }
    }
}
