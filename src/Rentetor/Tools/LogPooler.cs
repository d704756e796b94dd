using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Watches a static pool over a scope: on Dispose, logs a warning when more of its elements are out than when
    /// the scope began (elements taken and never given back).
    /// </summary>
    public sealed class LogPooler : IDisposable, IPoolable
    {
        private StaticPool _pool;
        private string _postfix;
        private int _activeAtStart;

        public static LogPooler Get(StaticPool pool, string postfix)
        {
            var scope = StaticPooler<LogPooler>.Get();
            scope._pool = pool;
            scope._postfix = postfix;
            scope._activeAtStart = pool.ActiveCount;
            return scope;
        }

        public void Dispose()
        {
            var leaked = _pool.ActiveCount - _activeAtStart;
            if (leaked > 0)
            {
                Debug.LogWarning($"[Pool] {_pool.Type.Name}: {leaked} element(s) not freed ({_postfix})");
            }
            StaticPooler.Free(this);
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            _pool = null;
            _postfix = null;
            _activeAtStart = 0;
        }
    }
}
