/*
 * A pooled scope that overrides a camera's lerp duration while it is held. Pool applies the given
 * duration, and ResetElement sets the override back to zero. With a null camera, neither call
 * changes anything.
 */
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class OverrideLerpDurationScope : IPoolable
    {
        TacticMapCamera Camera { get; set; }
        public static OverrideLerpDurationScope Pool(TacticMapCamera camera, float duration)
        {
            var returned = StaticPooler<OverrideLerpDurationScope>.Get();
            returned.Camera = camera;
            if (camera.IsNotNull())
            {
                camera.OverrideLerpDuration(duration);
            }
            return returned;
        }
        public void Prepare()
        {

        }
        public void ResetElement()
        {
            if (Camera.IsNotNull())
            {
                // This always writes zero, not whatever override was in place before Pool ran.
                Camera.OverrideLerpDuration(0f);
            }
        }
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
