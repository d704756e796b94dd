// Stand-in for UnityEngine.Timeline.ITimelineClipAsset: a clip asset that tells the timeline what it allows.
namespace UnityEngine.Timeline
{
    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }
}
