namespace Rentetor.Tools
{
    /// <summary>
    /// An element that a pooler hands out and takes back: Prepare runs when it is handed out, ResetElement when it
    /// is given back, so a reused element starts clean.
    /// </summary>
    public interface IPoolable
    {
        void Prepare();

        void ResetElement();
    }
}
