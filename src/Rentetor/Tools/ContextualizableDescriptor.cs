using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Builds the descriptions of one kind of object, naming things in them with its formatter.
    /// </summary>
    public abstract class ContextualizableDescriptor<T> : RentetorScriptableObject where T : IContextualizable
    {
        [SerializeField] protected Formatter _formatter;

        /// <summary>The object's description; false for no object or one the descriptor does not describe.</summary>
        public bool TryGetDescription(T contextualizable, out Description<T> description)
        {
            if (contextualizable == null)
            {
                description = null;
                return false;
            }
            return TryGetValue(contextualizable, out description);
        }

        protected abstract bool TryGetValue(T contextualizable, out Description<T> description);
    }
}
