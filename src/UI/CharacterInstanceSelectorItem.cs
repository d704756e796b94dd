/*
 * One entry in the character selector. Every frame, it recomputes whether its character can be
 * selected. When picked, it records the selection with the flow manager. When its item updates, it
 * pushes the character to a CharacterInstanceUI.
 */
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    [AddComponentMenu("ValleLia/TacticMap/UI/CharacterInstanceSelectorItem")]
    public class CharacterInstanceSelectorItem : SelectorItem<CharacterInstance>
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private bool                    _canSelectCorps      = true;
        [SerializeField] private TacticMapFlowManager    _flow                = null;
        [SerializeField] private CharacterInstanceUI     _view                = null;
        [SerializeField] private CharacterInstanceList   _selectableCharacters = null;

        #endregion

        // ==============================================================================================================
        #region Unity API

        private void Update() => this.SetCanBeSelected();

        #endregion

        // ==============================================================================================================
        #region Public Methods

        protected override bool CheckCanBeSelected()
        {
            // An entry passes only when the base check allows it, a character is set, and that
            // character is in the selectable list.
            if (!base.CheckCanBeSelected())
                return false;
            if (_item == null || !_selectableCharacters.Contains(_item))
                return false;
            // A living character passes these checks. A corpse passes only when _canSelectCorps is
            // switched on.
            return _item.Alive || (_canSelectCorps && _item.IsCorpse());
        }

        protected override void OnSelected() 
        {
            _flow.RecordSelectedCharacter();
        }

        protected override void OnUpdated()
        {
            base.OnUpdated();
            // Runs the base update first, then refreshes the view with the current item.
            _view.SetInstance(_item);
        }

        #endregion
    }
}
