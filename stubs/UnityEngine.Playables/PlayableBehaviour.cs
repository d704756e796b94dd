// Stand-in for UnityEngine.Playables.PlayableBehaviour: the script part of a playable; a graph calls it back.
namespace UnityEngine.Playables
{
    public abstract class PlayableBehaviour
    {
        /// <summary>Called each frame the playable is evaluated; playerData is the object its track is bound to.</summary>
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
        }

        /// <summary>Called when the playable is destroyed, with its graph.</summary>
        public virtual void OnPlayableDestroy(Playable playable)
        {
        }
    }
}
