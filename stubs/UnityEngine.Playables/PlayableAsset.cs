// Stand-in for UnityEngine.Playables.PlayableAsset: an asset that builds playables into a graph.
namespace UnityEngine.Playables
{
    public abstract class PlayableAsset : ScriptableObject
    {
        /// <summary>Builds this asset's playable in graph; owner is the object that plays it.</summary>
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }
}
