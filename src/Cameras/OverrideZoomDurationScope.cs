/*
 * A pooled scope that overrides a camera's zoom duration while it is held. Pool applies the given
 * duration, and ResetElement sets the override back to zero. With a null camera, neither call
 * changes anything.
 */
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class OverrideZoomDurationScope : IPoolable
    {
        TacticMapCamera Camera { get; set; }
        public static OverrideZoomDurationScope Pool(TacticMapCamera camera, float duration)
        {
            var returned = StaticPooler<OverrideZoomDurationScope>.Get();
            returned.Camera = camera;
            if (camera.IsNotNull())
            {
                camera.OverrideZoomDuration(duration);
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
                Camera.OverrideZoomDuration(0f);
            }
        }
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
