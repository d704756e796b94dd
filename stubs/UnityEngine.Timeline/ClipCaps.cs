// Stand-in for UnityEngine.Timeline.ClipCaps: what a timeline clip allows (looping, blending, speed changes...).
using System;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps
    {
    }
}
