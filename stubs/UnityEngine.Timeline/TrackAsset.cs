// Stand-in for UnityEngine.Timeline.TrackAsset: the base of a timeline track, holding clips and bound to a scene
// object through the PlayableDirector. There is no timeline playback, so a track builds no playable of its own.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => default;

        /// <summary>Tells driver which properties the track drives on director's bindings; the base track drives none.</summary>
        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver)
        {
        }
    }
}
