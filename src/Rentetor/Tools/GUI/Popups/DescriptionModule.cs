using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// A pooled part of a description popup that shows one kind of description item (a preview, a picture...).
    /// </summary>
    public abstract class DescriptionModule : MonoBehaviour, IPoolable
    {
        /// <summary>Shows the item.</summary>
        public abstract void Process(DescriptionItem descriptionItem);

        public virtual void Prepare()
        {
        }

        /// <summary>Clears what the module shows; runs when it goes back to its pool.</summary>
        public abstract void ResetElement();
    }
}
