/*
 * One entry in the special action selector. It shows its action paired with the selected
 * character, and it can be selected only when that character can use the action on the current
 * tactic map.
 */
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    public class SpecialActionSelectorItem : SelectorItem<SpecialActionProxy>
    {
        [SerializeField] private CharacterInstanceReference _selectedCharacter;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private SpecialActionUI _view;
        [SerializeField] private UnitsTrackedData _trackedData;
        
        private SpecialActionUiContext _context;

        /// <summary>
        /// Created once and then reused, so each refresh overwrites the same context instead of
        /// allocating a new one.
        /// </summary>
        private SpecialActionUiContext Context => _context ?? (_context = new SpecialActionUiContext());
        
        
        protected override void OnUpdated()
        {
            base.OnUpdated();
            var viewModel = Context;
            viewModel.SA = Item;
            viewModel.Owner = _selectedCharacter.SafeGetObject();
            if (_view)
            {
                _view.SetInstance(viewModel);
            }
        }

        protected override bool CheckCanBeSelected()
        {
            if (!base.CheckCanBeSelected())
                return false;
            
            // When no character reference is wired, no usage check applies; a reference that is
            // wired but empty blocks selection.
            if (_selectedCharacter.IsNull())
                return true;
            
            var character = _selectedCharacter.SafeGetObject();
            if (_item.IsNull() || character.IsNull())
                return false;
            
            return _item.CanUse(_flow.TacticMap, character, _trackedData);
        }
    }
}
