/*
 * Shows the localized text for an enemy sheet, looked up in an enemies text table; when the sheet
 * is null or has no entry, the text target is set to null.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.Localization;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class EnemyTextView : EnemySheetUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private EnemiesLocalizedTextTable _table;
        [SerializeField] private LocalizeStringValueTarget _text;
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(EnemySheet sheet)
        {
            // The early return stops a found handler from being overwritten by the null assignment
            // below.
            if (sheet.IsNotNull()
                && _table.TryGetValue(sheet, out LocalizedStringHandler handler))
            {
                _text.SafeSetValue(handler);
                return;
            }
            _text.SafeSetValue(null);
        }
        #endregion
    }
    // ************************************
}
