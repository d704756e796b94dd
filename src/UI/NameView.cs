/*
 * Writes the display name from the unit's sheet into a text; a null unit or sheet passes null to
 * SetText.
 */
using Rentetor.ValleLia.Characteristics;
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
   // ************************************
    internal class NameView : CharacterInstanceUiElement
    {
       //_variables
       #region Variables
        [SerializeField] private RentetorText _text;
       #endregion

       //_methods
       #region Methods
        protected override void SetUp(CharacterInstance instance)
        {
            _text.SetText(instance?.Sheet?.DisplayName);
        }
       #endregion
    }
   // ************************************
}
