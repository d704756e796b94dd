using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// The animation clock: game time (scaled, so faster time makes ticks come faster) cut into ticks of
    /// FrameDuration seconds. At 60 frames per second there is one tick per frame; when time runs faster, several
    /// ticks can pass in one frame.
    /// </summary>
    public static class Tick
    {
        public const float FrameDuration = 1f / 60f;

        private static Action _onTick;
        private static Runner _runner;

        /// <summary>The number of ticks since the start of the game time.</summary>
        public static int CurrentFrame => Mathf.FloorToInt(Time.time / FrameDuration + FrameEpsilon);

        /// <summary>Absorbs the rounding of the summed frame times, so a tick that is due is not seen one frame late.</summary>
        private const float FrameEpsilon = 0.001f;

        /// <summary>Waits until the given number of ticks has passed.</summary>
        public static IEnumerator WaitForFrames(int frames = 1)
        {
            var end = CurrentFrame + frames;
            while (CurrentFrame < end)
            {
                yield return null;
            }
        }

        /// <summary>Adds (toggle true) or removes (toggle false) a callback called once for every tick that passes.</summary>
        public static void Register(Action callback, bool toggle)
        {
            if (!toggle)
            {
                _onTick -= callback;
                return;
            }
            _onTick += callback;
            if (_runner == null)
            {
                var host = new GameObject(nameof(Tick));
                UnityEngine.Object.DontDestroyOnLoad(host);
                _runner = host.AddComponent<Runner>();
            }
        }

        /// <summary>The hidden behaviour that sends the ticks of each frame.</summary>
        private sealed class Runner : MonoBehaviour
        {
            private int _lastFrame = -1;

            private void Update()
            {
                var current = CurrentFrame;
                if (_lastFrame < 0)
                {
                    _lastFrame = current;
                }
                for (; _lastFrame < current; _lastFrame++)
                {
                    _onTick?.Invoke();
                }
            }
        }
    }
}
