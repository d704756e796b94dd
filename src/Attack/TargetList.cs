/*
 * Pooled List<Target> taken from StaticPooler; Dispose and Free return it to the pool, and
 * ResetElement clears it so a reused list starts empty.
 */
using Rentetor.Tools;
using System;
using System.Collections.Generic;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class TargetList : List<Target>, IPoolable, IDisposable
    {
        public void Free()
        {
            StaticPooler<TargetList>.Free(this);
        }

        public static TargetList Get()
        {
            return StaticPooler<TargetList>.Get();
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            this.Clear();
        }

        public void Dispose()
        {
            Free();
        }
    }
}
