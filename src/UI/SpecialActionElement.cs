/*
 * Keeps a shared table from each special action to the UI element currently showing it, so other
 * code can ask that element for its world rect. Registering binds the current context, and
 * unregistering passes null, which releases this element's entry.
 */
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class SpecialActionElement : SpecialActionUiElement, IRectProvider
    {
        [SerializeField] private RectTransform _rect;
        [SerializeField] private SpecialActionElementTable _table;

        private SpecialActionProxy _registered;

        protected override void AdditionnalRegister(bool register)
        {
            base.AdditionnalRegister(register);
            if (register)
            {
                SetUp(Current);
            }
            else
            {
                SetUp(null);
            }
        }

        protected override void SetUp(SpecialActionUiContext context)
        {
            SpecialActionProxy modifier = context?.SA;
            // The same action again: the entry is rewritten, since another element showing that
            // action may have taken it over.
            if (_registered == modifier)
            {
                if (_registered == null)
                    return;
                _table[_registered] = this;
                return;
            }

            // The old entry is removed only if this element still owns it; if a second element
            // took the same action, that element's entry is left intact.
            if (_registered != null && _table.TryGetValue(_registered, out SpecialActionElement current) && current == this)
            {
                _table.Remove(_registered);
                _registered = null;
            }

            _registered = modifier;
            if (_registered == null)
                return;
            _table[_registered] = this;
        }

        public bool TryGetWorldRect(out Rect rect)
        {
            rect = _rect.GetWorldRect();
            return true;
        }
    }
}
