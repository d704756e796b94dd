namespace Rentetor.Tools
{
    /// <summary>
    /// Typed access to the StaticPooler pool of T: Get reuses a freed element (or creates one) and prepares it.
    /// </summary>
    public static class StaticPooler<T> where T : class
    {
        public static StaticPool Pool { get; } = StaticPooler.GetPool(typeof(T));

        public static T Get() => (T)Pool.Get();

        public static void Free(T element) => StaticPooler.Free(element);
    }
}
