namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// One play of an audio event, which can be stopped before it ends.
    /// </summary>
    public interface IAudioEventPlayer
    {
        void Stop();
    }
}
