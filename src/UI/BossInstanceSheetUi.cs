/*
 * Passes the selected boss's sheet to a BossSheetUi. When no boss is set, the ?. chain hands on
 * null, so the sheet view receives a null sheet.
 */
using Rentetor.ValleLia.LevelBuilding.UI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class BossInstanceSheetUi : BossInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private BossSheetUi _sheetUi = null;

        #endregion

        // ==============================================================================================================
        protected override void SetUp(BossInstance instance)
        {
            var sheet = instance?.Sheet;
            _sheetUi.SetInstance(sheet);
        }
    }
}
