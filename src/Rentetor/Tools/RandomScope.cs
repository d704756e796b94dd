using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Rentetor.Tools
{
    /// <summary>
    /// Seeds the engine's random for the scope, so the same seed gives the same draws. The random after the scope goes
    /// on from a seed drawn when the scope began, so the seeded draws do not change the sequence around them.
    /// </summary>
    public sealed class RandomScope : IDisposable
    {
        private readonly int _resumeSeed;

        public RandomScope(int seed)
        {
            _resumeSeed = Random.Range(int.MinValue, int.MaxValue);
            Random.InitState(seed);
        }

        public void Dispose() => Random.InitState(_resumeSeed);
    }
}
