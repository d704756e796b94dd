// Stand-in for ResourceManagement's AsyncOperationHandle (UnityEngine.ResourceManagement.AsyncOperations): the caller's
// view of a load or an instantiation. `yield return handle` in a coroutine waits until it is done; WaitForCompletion
// finishes it at once. A default or released handle is not valid.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle : IEnumerator
    {
        internal AsyncOperationHandle(AsyncOperationBase operation)
        {
            Operation = operation;
        }

        internal AsyncOperationBase Operation { get; }

        /// <summary>Whether the operation is done; a default or released handle counts as done, as in the engine.</summary>
        public bool IsDone => !IsValid() || Operation.IsDone;

        public bool IsValid() => Operation != null && !Operation.Released;

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset()
        {
        }
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal AsyncOperationHandle(AsyncOperationBase operation)
        {
            Operation = operation;
        }

        internal AsyncOperationBase Operation { get; }

        /// <summary>Whether the operation is done; a default or released handle counts as done, as in the engine.</summary>
        public bool IsDone => !IsValid() || Operation.IsDone;

        /// <summary>The loaded asset or instance; default until done, and when the operation failed.</summary>
        public TObject Result
        {
            get
            {
                var operation = ValidOperation;
                return operation.IsDone && operation.Result is TObject result ? result : default;
            }
        }

        public AsyncOperationStatus Status => ValidOperation.IsDone ? Operation.Status : AsyncOperationStatus.None;

        public bool IsValid() => Operation != null && !Operation.Released;

        /// <summary>Finishes the operation now and returns its result (default for an invalid handle).</summary>
        public TObject WaitForCompletion()
        {
            if (!IsValid())
            {
                return default;
            }
            Operation.Complete();
            return Operation.Result is TObject result ? result : default;
        }

        internal AsyncOperationBase ValidOperation =>
            IsValid() ? Operation : throw new Exception("Attempting to use an invalid operation handle");

        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) =>
            new AsyncOperationHandle(handle.Operation);

        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext() => !IsDone;

        void IEnumerator.Reset()
        {
        }
    }
}
