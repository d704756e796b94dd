// Stand-in for UnityEngine.Playables.FrameData: what a graph tells a playable about the frame being evaluated.
namespace UnityEngine.Playables
{
    public struct FrameData
    {
    }
}
