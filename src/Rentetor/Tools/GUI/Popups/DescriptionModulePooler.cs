using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Asset that a description popup asks for each item: the pooler of the item's kind shows it with one of its
    /// pooled modules, which the popup gives back when it closes.
    /// </summary>
    public abstract class DescriptionModulePooler : RentetorScriptableObject
    {
        /// <summary>
        /// Shows the item with a pooled module placed under <paramref name="parent"/>; false (and no module) for an
        /// item of another kind.
        /// </summary>
        public abstract bool TryShow(DescriptionItem descriptionItem, Transform parent, out DescriptionModule module);

        /// <summary>Takes back a module this pooler handed out.</summary>
        public abstract void Free(DescriptionModule module);
    }
}
