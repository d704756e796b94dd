namespace DTT.Utils
{
    /// <summary>
    /// The utilities' name for the animation clock; it reads Rentetor.Tools.Tick, so both names count the same ticks.
    /// </summary>
    public static class Tick
    {
        public static int CurrentFrame => Rentetor.Tools.Tick.CurrentFrame;
    }
}
