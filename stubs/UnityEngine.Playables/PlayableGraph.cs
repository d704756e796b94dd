// Stand-in for UnityEngine.Playables.PlayableGraph: the set of playables built for one playback. It keeps them and the
// table that resolves their exposed references; destroying it calls OnPlayableDestroy on each behaviour. There is no
// timeline playback, so nothing evaluates the graph.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        private GraphData _data;

        public IExposedPropertyTable GetResolver() => _data?.Resolver;

        internal void Add(Playable playable) => _data.Playables.Add(playable);

        private sealed class GraphData
        {
            public readonly List<Playable> Playables = new List<Playable>();
            public IExposedPropertyTable Resolver;
            public bool Destroyed;
        }
    }
}
