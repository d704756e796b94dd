/*
 * Wraps a special action proxy in a reused context, with the owner taken from a character
 * reference, and hands it to a special action view.
 */
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class SpecialActionUIContextView : SpecialActionProxyUiElement
    {
        [SerializeField]
        private SpecialActionUI _view;
        [SerializeField]
        private CharacterInstanceReference _owner;
        private SpecialActionUiContext _context;
        private SpecialActionUiContext Context => _context ??= new();
        protected override void SetUp(SpecialActionProxy instance)
        {
            // The view is cleared first, so a null proxy leaves it empty.
            _view.SetInstance(null);
            if (instance.IsNull())
            {
                return;
            }

            Context.Owner = _owner.SafeGetObject();
            Context.SA = instance;
            _view.SetInstance(_context);
        }
    }
}
