/*
 * A pooled scope that keeps a camera locked while it is held. Pool stores the camera and locks it,
 * and ResetElement unlocks that same stored camera. A null camera is stored, but it is never
 * locked or unlocked.
 */
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class LockCameraScope : IPoolable
    {
        TacticMapCamera Camera { get; set; }
        public static LockCameraScope Pool(TacticMapCamera camera)
        {
            var returned = StaticPooler<LockCameraScope>.Get();
            returned.Camera = camera;
            if (camera.IsNotNull())
            {
                camera.Lock(true);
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
                Camera.Lock(false);
            }
        }
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
