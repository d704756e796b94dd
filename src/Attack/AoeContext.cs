/*
 * Keeps the nodes an area attack covers in a list, with a lazily built hash set of the same nodes
 * for fast membership tests. Copy and explicit SetHash calls bring the set back in line with the
 * list.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Characteristics;
using Rentetor.ValleLia.Pathfinding;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    public class AoeContext
    {
        private List<Node> _nodes;
        private HashSet<Node> _hash;

        private HashSet<Node> Hash => _hash ??= new HashSet<Node>(10);
        public List<Node> Nodes => _nodes ??= new List<Node>(10);

        public void Reset()
        {
            Nodes.Clear();
            Hash.Clear();
        }

        public bool Contains(Node node)
        {
            // The only resync trigger is a count mismatch. A same-size edit to Nodes needs a
            // SetHash call. A list holding duplicates never matches the set's count, so every such
            // call resyncs.
            if (Hash.Count != Nodes.Count) SetHash();
            return Hash.Contains(node);
        }

        public void Copy(AoeContext context)
        {
            Reset();
            Nodes.AddRange(context.Nodes);
            SetHash();
        }

        public void SetHash()
        {
            Hash.Synchronize(Nodes);
        }
    }
}
