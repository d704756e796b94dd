using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// A pooled entry of a list view: it shows its item through its selectable view.
    /// </summary>
    public class UIControllerItem<T, TRef, TElement, TUI> : MonoBehaviour, IControllerItem<T>
        where TRef : Reference<T>
        where TElement : SelectableUiElement<T>
        where TUI : SelectableUI<T, TRef, TElement>
    {
        [SerializeField] private TUI _ui;

        public void SetItem(T item)
        {
            _ui.SetInstance(item);
        }
    }
}
