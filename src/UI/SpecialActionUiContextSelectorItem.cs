/*
 * Selector entry that pushes its context to its view on every refresh; when no view is assigned,
 * it only runs the base refresh.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/SpecialActions/SpecialActionUiContextSelectorItem")]
    public class SpecialActionUiContextSelectorItem : Tools.GUI.SelectorItem<SpecialActionUiContext>
    {
        [SerializeField] private SpecialActionUI _view;
        protected override void OnUpdated()
        {
            base.OnUpdated();
            if (_view)
            {
                _view.SetInstance(_item);
            }
        }
    }
}
