namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// An updateable whose change notifications can be held back while a LockUpdateScope is open. Its
    /// CallUpdateCallback notifies the listeners at once; a change that may happen under a lock goes through
    /// TryCallUpdateCallbackOrDelay instead.
    /// </summary>
    public interface ILockableUpdateable : IUpdateable
    {
        void CallUpdateCallback();
    }
}
