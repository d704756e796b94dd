/*
 * Writes an enemy sheet's Priority into a text through a format with an {Init} placeholder; a null
 * sheet clears the text.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.Tools.Localization;
using TMPro;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class InitiativeTextView : EnemySheetUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private string _format = "{Init}";
        #endregion

        //_methods
        #region Methods
        protected override void SetUp(EnemySheet instance)
        {
            if (instance == null)
            {
                _text.text = null;
                return;
            }

            using (var dic = Rentetor.Tools.PoolableDictionary<string, int>.Pool())
            {
                // The key must match the placeholder name in _format; the pooled dictionary is
                // released when the block ends.
                dic.Dictionary.Add("Init", instance.Priority);
                _text.text = _format.LFormatSmart(dic.Dictionary);
            }
        }
        #endregion
    }
    // ************************************
}
