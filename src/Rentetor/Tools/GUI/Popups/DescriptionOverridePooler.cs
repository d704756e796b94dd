using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Asset that a description popup asks before showing a description: an override that knows the description
    /// shows the described object with one of its pooled items (a full view instead of lines of text), which the
    /// popup gives back when it closes.
    /// </summary>
    public abstract class DescriptionOverridePooler : RentetorScriptableObject
    {
        /// <summary>
        /// Shows the description with a pooled item placed under <paramref name="parent"/>; false (and no item) for
        /// a description the override does not know.
        /// </summary>
        public abstract bool TryShow(DescriptionPopup popup, Description description, Transform parent, out Component item);

        /// <summary>Takes back an item this override handed out.</summary>
        public abstract void Free(Component item);
    }
}
