/*
 * Fades in when the unit has the configured status and shows that status's count as
 * culture-formatted text. Otherwise it fades out and clears the text.
 */
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    class StatusView : CharacterInstanceUiElement
    {
        [SerializeField] private Status _status;
        [Space]
        [SerializeField] private CanvasFade _fade;
        [SerializeField] private Tools.RentetorText _turnCountText;
        
        protected override void SetUp(CharacterInstance instance)
        {
            bool validUnit = instance != null && instance.HasStatus(_status);
            _fade.Fade(validUnit);
            // The text stays empty when the status is present but TryGetStatus fails.
            if (validUnit && instance.TryGetStatus(_status, out int count))
            {
                _turnCountText.SetText(count.ToCulture());
            }
            else
            {
                _turnCountText.SetText(string.Empty);
            }
        }
    }
}
