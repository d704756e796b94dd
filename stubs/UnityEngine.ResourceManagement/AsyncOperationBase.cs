// Stand-in for ResourceManagement's operation behind a handle (UnityEngine.ResourceManagement.AsyncOperations). An
// operation completes one frame after it starts, through the engine's coroutine loop (or at once on
// WaitForCompletion); completing runs its work (finding the asset, cloning the prefab), which sets the result or the
// failure.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal sealed class AsyncOperationBase
    {
        private readonly Func<object> _work;
        private readonly Action<object> _release;
        private readonly int _startFrame;
        private readonly List<(Delegate key, Action<AsyncOperationBase> call)> _completed = new List<(Delegate, Action<AsyncOperationBase>)>();

        /// <param name="work">Produces the result; an exception it throws makes the operation fail.</param>
        /// <param name="release">Undoes the result when the handle is released (destroys an instance); may be null.</param>
        internal AsyncOperationBase(string debugName, Func<object> work, Action<object> release)
        {
            DebugName = debugName;
            _work = work;
            _release = release;
            _startFrame = Time.frameCount;
            Live.Add(this);
            EngineLoop.StartCoroutine(null, CompleteNextFrame());
        }

        /// <summary>The operations not released yet, oldest first.</summary>
        internal static List<AsyncOperationBase> Live { get; } = new List<AsyncOperationBase>();

        internal string DebugName { get; }

        internal bool Released { get; private set; }

        internal object Result { get; private set; }

        internal AsyncOperationStatus Status { get; private set; }

        /// <summary>Done once a frame has passed since it started; asking completes it when it is due.</summary>
        internal bool IsDone
        {
            get
            {
                if (Status == AsyncOperationStatus.None && Time.frameCount > _startFrame)
                {
                    Complete();
                }
                return Status != AsyncOperationStatus.None;
            }
        }

        internal void Complete()
        {
            if (Status != AsyncOperationStatus.None || Released)
            {
                return;
            }
            try
            {
                Result = _work();
                Status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                Status = AsyncOperationStatus.Failed;
                Debug.LogError($"{DebugName}: {e.Message}");
            }
            var completed = _completed.ToArray();
            _completed.Clear();
            foreach (var (_, call) in completed)
            {
                call(this);
            }
        }

        internal void Release()
        {
            if (Released)
            {
                return;
            }
            Released = true;
            Live.Remove(this);
            if (Status == AsyncOperationStatus.Succeeded && Result != null)
            {
                _release?.Invoke(Result);
            }
        }

        private IEnumerator CompleteNextFrame()
        {
            yield return null;
            Complete();
        }
    }
}
