using System;

namespace Rentetor
{
    public static class EnumExtensions
    {
        /// <summary>1 when the flags hold the flag, 0 otherwise, to weigh a value by a flag.</summary>
        public static int HasFlagToInt(this Enum flags, Enum flag) => flags.HasFlag(flag) ? 1 : 0;
    }
}
