using UnityEngine;

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Description override showing a <typeparamref name="T"/> with items of <typeparamref name="TPooler"/>;
    /// TryProcess tells which descriptions it knows and the object they describe.
    /// </summary>
    public abstract class DescriptionOverridePooler<T, TItem, TPooler> : DescriptionOverridePooler
        where TItem : Component, IControllerItem<T>
        where TPooler : Pooler<TItem>
    {
        [SerializeField] private TPooler _pooler;

        public override bool TryShow(DescriptionPopup popup, Description description, Transform parent, out Component item)
        {
            if (!TryProcess(popup, description, out var context))
            {
                item = null;
                return false;
            }
            var element = _pooler.Get();
            element.transform.SetParent(parent, false);
            element.SetItem(context);
            item = element;
            return true;
        }

        public override void Free(Component item)
        {
            if (item is TItem element)
            {
                element.SetItem(default);
                _pooler.Free(element);
            }
        }

        /// <summary>The object the description shows, when the override knows the description.</summary>
        protected abstract bool TryProcess(DescriptionPopup popup, Description description, out T context);
    }
}
