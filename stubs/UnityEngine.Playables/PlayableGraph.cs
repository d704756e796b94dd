// Stand-in for UnityEngine.Playables.PlayableGraph: the set of playables built for one playback. It keeps them and the
// table that resolves their exposed references; destroying it calls OnPlayableDestroy on each behaviour. There is no
// timeline playback, so nothing evaluates the graph.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        private GraphData _data;

        public static PlayableGraph Create() => new PlayableGraph { _data = new GraphData() };

        public bool IsValid() => _data is not null && !_data.Destroyed;

        public IExposedPropertyTable GetResolver() => _data?.Resolver;

        public void SetResolver(IExposedPropertyTable resolver) => _data.Resolver = resolver;

        public void Destroy()
        {
            if (!IsValid())
            {
                return;
            }
            _data.Destroyed = true;
            foreach (var playable in _data.Playables)
            {
                playable.Behaviour.OnPlayableDestroy(playable);
            }
            _data.Playables.Clear();
        }

        internal void Add(Playable playable) => _data.Playables.Add(playable);

        private sealed class GraphData
        {
            public readonly List<Playable> Playables = new List<Playable>();
            public IExposedPropertyTable Resolver;
            public bool Destroyed;
        }
    }
}
