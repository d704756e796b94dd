using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Description override for the descriptions of a <typeparamref name="T"/> (Description&lt;T&gt;), shown with
    /// pooled <typeparamref name="TItem"/>s.
    /// </summary>
    public class DescriptionOverridePooler<T, TItem> : DescriptionOverridePooler<T, TItem, BehaviourPooler<TItem>>
        where TItem : Component, IControllerItem<T>
    {
        protected override bool TryProcess(DescriptionPopup popup, Description description, out T context)
        {
            if (description is Description<T> typed)
            {
                context = typed.context;
                return true;
            }
            context = default;
            return false;
        }
    }
}
