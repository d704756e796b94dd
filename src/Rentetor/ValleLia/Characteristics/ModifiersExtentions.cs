using System.Collections.Generic;

namespace Rentetor.ValleLia.Characteristics
{
    public static class ModifiersExtentions
    {
        public static bool IsNullOrEmpty(this Modifiers modifiers) => modifiers == null || modifiers.IsEmpty;

        /// <summary>
        /// A pooled copy of the set, which the caller frees; freeing it leaves the source untouched.
        /// </summary>
        public static Modifiers Pool(this Modifiers source)
        {
            var copy = Modifiers.Pool();
            copy.Add(source);
            return copy;
        }

        /// <summary>
        /// A pooled set holding the given modifiers, which the caller frees.
        /// </summary>
        public static Modifiers Pool(List<CharacteristicModifier> modifiers)
        {
            var pooled = Modifiers.Pool();
            foreach (var modifier in modifiers)
            {
                pooled.Add(modifier);
            }
            return pooled;
        }
    }
}
