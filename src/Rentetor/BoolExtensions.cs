namespace Rentetor
{
    /// <summary>Negation written after a call, for conditions that read left to right.</summary>
    public static class BoolExtensions
    {
        public static bool Not(this bool value) => !value;

        public static bool IsFalse(this bool value) => !value;
    }
}
