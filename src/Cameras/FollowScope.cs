/*
 * A pooled handle that keeps the camera following a target while it is held. Pool starts the
 * camera's follow coroutine and keeps its handle. Dispose gives the object back to StaticPooler,
 * and ResetElement stops the coroutine if it is still running and clears the handle.
 */
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public class FollowScope : IPoolable
    {
        WaitForRentetorCoroutine _routine = null;
        public static FollowScope Pool(TacticMapCamera camera, Transform target, Vector2 offset, bool clamp)
        {
            var returned = StaticPooler<FollowScope>.Get();
            returned._routine = CoroutineHelper.StartCoroutine(camera.FollowTargetRoutine(target, offset, clamp));
            return returned;
        }
        public void Prepare()
        {

        }
        public void ResetElement()
        {
            _routine.SafeStopIfRunning();
            _routine = null;
        }
        public void Dispose()
        {
            StaticPooler.Free(this);
        }
    }
}
