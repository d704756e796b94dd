// Stand-in for UnityEngine.Playables.ScriptPlayable<T>: a playable whose behaviour is a script of type T.
namespace UnityEngine.Playables
{
    public struct ScriptPlayable<T> where T : PlayableBehaviour, new()
    {
        private readonly Playable _playable;

        private ScriptPlayable(Playable playable)
        {
            _playable = playable;
        }

        /// <summary>A new playable in graph, with a new behaviour of type T.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph)
        {
            var playable = new Playable(new T());
            graph.Add(playable);
            return new ScriptPlayable<T>(playable);
        }

        public T GetBehaviour() => (T)_playable.Behaviour;

        public static implicit operator Playable(ScriptPlayable<T> playable) => playable._playable;
    }
}
