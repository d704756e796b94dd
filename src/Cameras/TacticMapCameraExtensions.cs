/*
 * Extension helpers for driving the tactic map camera from coroutines and using-blocks. The focus
 * helpers either build IEnumerator routines from the camera's focus calls, guarding against a null
 * camera, a null unit or an empty target list, or loop forever following a transform. The
 * duration, zoom and lock helpers hand out pooled IDisposable scopes. A zero or negative duration
 * maps to a shared dummy, so a using-block still compiles and runs with no override.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    public static class TacticMapCameraExtensions
    {
        // ==============================================================================================================
        #region Focus

        public static IEnumerator FollowTargetRoutine(this TacticMapCamera camera, Transform transform) 
            => FollowTargetRoutine(camera, transform, default(Vector2), true);
        /// <summary>
        /// This routine never finishes on its own: it refocuses once per frame until the caller
        /// stops it. It reads transform.position on every pass, so the camera tracks a moving
        /// target, shifted by the offset converted to a Vector3.
        /// </summary>
        public static IEnumerator FollowTargetRoutine(this TacticMapCamera camera, Transform transform, Vector2 offset, bool clamp = true)
        {
            while (true)
            {
                camera.Focus(transform.position + offset.ToVector3(), clamp);
                yield return null;
            }
        }

        public static FollowScope FollowTargetScope(this TacticMapCamera camera, Transform transform)
            => FollowTargetScope(camera, transform, default(Vector2), true);
        /// <summary>
        /// Wraps the same follow arguments in a pooled FollowScope instead of a raw coroutine.
        /// </summary>
        public static FollowScope FollowTargetScope(this TacticMapCamera camera, Transform transform, Vector2 offset, bool clamp = true)
        {
            return FollowScope.Pool(camera, transform, offset, clamp);
        }

        /// <summary>
        /// A null camera yields a null routine. A null path, graph or node list flows through the
        /// ?. chain as null into Barycentre and FocusNode.
        /// </summary>
        public static IEnumerator FocusPath(this TacticMapCamera camera, PathContext path)
        {
            if (camera is null)
                return null;
            return camera.FocusNode(path?.Graph?.Barycentre(path?.path?.Nodes));
        }

        /// <summary>
        /// Returns null for a null flow manager; otherwise it uses the flow's camera with the
        /// overload below.
        /// </summary>
        public static IEnumerator FocusIfNotInViewport(this TacticMapFlowManager flow, IEntity unit)
        {
            if (flow.IsNull())
                return null;
            return FocusIfNotInViewport(flow.Camera, unit);
        }

        /// <summary>
        /// Because this is an iterator, nothing runs until it is iterated. It then ends at once for
        /// a null camera, a null unit or a unit already in the viewport. Otherwise it yields the
        /// routine that focuses on the unit's current node.
        /// </summary>
        public static IEnumerator FocusIfNotInViewport(this TacticMapCamera camera, IEntity unit)
        {
            if (camera.IsNull() || unit == null || camera.IsInViewport( unit.transform))
                yield break;
            yield return camera.FocusNode(unit.CurrentNode);
        }
        /// <summary>
        /// Unlike the iterator above, this returns null rather than an empty routine when the
        /// camera is null or the target list is null or empty, so callers must accept a null
        /// result.
        /// </summary>
        public static IEnumerator FocusMultipleTargets(this TacticMapCamera camera, System.Collections.Generic.List<Node> targets, bool immediate = true)
        {
            if (camera.IsNotNull() && !targets.IsNullOrEmpty())
                return camera.FocusTargets(targets, immediate);
            return null;
        }

        /// <summary>
        /// Returns null when the camera is null; otherwise it returns the camera's own focus
        /// routine for the node and direction.
        /// </summary>
        public static IEnumerator SafeFocus(this TacticMapCamera camera, Node node, EDirection direction)
        {
            if (camera.IsNotNull())
                return camera.Focus(node, direction);
            return null;
        }
        #endregion

        // ==============================================================================================================
        #region Duration

        public static System.IDisposable OverrideLerpDuration(this TacticMapCamera camera, float lerpDuration)
        {
            // A duration of zero or less gets the shared no-op disposable, so the caller's
            // using-block needs no special case.
            if (lerpDuration <= 0)
                return DisposableDummy.Instance;
            
            return OverrideLerpDurationScope.Pool(camera, lerpDuration);
        }

        /// <summary>
        /// Hands out a pooled scope built from the camera alone, with no duration check.
        /// </summary>
        public static ResetZoomScope ResetZoom(this TacticMapCamera camera) 
            => ResetZoomScope.Pool(camera);

        /// <summary>
        /// Same rule as the lerp override: zero or less returns the dummy, and anything else
        /// returns a pooled zoom duration scope.
        /// </summary>
        public static System.IDisposable OverrideZoom(this TacticMapCamera camera, float zoomDuration)
        {
            if (zoomDuration <= 0)
                return DisposableDummy.Instance;

            return OverrideZoomDurationScope.Pool(camera, zoomDuration);
        }

        #endregion

        // ==============================================================================================================
        #region Lock
        
        public static System.IDisposable LockScope(this TacticMapCamera camera) => LockCameraScope.Pool(camera);
        #endregion
    }
}
