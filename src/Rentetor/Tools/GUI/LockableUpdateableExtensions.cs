namespace Rentetor.Tools.GUI
{
    public static class LockableUpdateableExtensions
    {
        /// <summary>Notifies the listeners now, or notes the change when a LockUpdateScope holds the target.</summary>
        public static void TryCallUpdateCallbackOrDelay(this ILockableUpdateable target)
        {
            if (!LockUpdateScope.TryDelay(target))
            {
                target.CallUpdateCallback();
            }
        }
    }
}
