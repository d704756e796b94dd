// Stand-in for UnityEngine.Playables.Playable: a handle to a node of a PlayableGraph.
namespace UnityEngine.Playables
{
    public struct Playable
    {
        internal Playable(PlayableBehaviour behaviour)
        {
            Behaviour = behaviour;
        }

        internal PlayableBehaviour Behaviour { get; }
    }
}
