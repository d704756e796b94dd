/*
 * Flags whether a character has an enemy sheet and hands that sheet, or null, to an enemy sheet
 * UI; a null instance counts as having no sheet.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.References;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class HasEnemySheetView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private BoolTarget _isEnemy;
        [SerializeField] private EnemySheetUI _sheetUI;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            var sheet = instance?.EnemySheet;
            // With ?. the call is skipped when the field is null.
            _isEnemy?.SafeSetValue(sheet != null);
            _sheetUI?.SetInstance(sheet);
        }
        #endregion
    }
    // ************************************
}
