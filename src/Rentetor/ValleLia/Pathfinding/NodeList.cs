using System;
using System.Collections.Generic;
using Rentetor.Tools;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// A pooled list of nodes handed to the caller, who gives it back with Free or Dispose.
    /// </summary>
    public class NodeList : IPoolable, IDisposable
    {
        public List<Node> List { get; } = new List<Node>(10);

        public static NodeList Get()
        {
            return StaticPooler<NodeList>.Get();
        }

        public void Free()
        {
            StaticPooler.Free(this);
        }

        public void Dispose()
        {
            Free();
        }

        public void Prepare()
        {
        }

        public void ResetElement()
        {
            List.Clear();
        }
    }
}
