/*
 * Shows the character's sprite in an image. The image is made fully transparent when no character
 * is set and fully opaque otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class CharacterInstancePortrait : CharacterInstanceUiElement
    {
        // ==============================================================================================================
        #region Inspector

        [SerializeField] private Image _image = null;

        #endregion
        
        // ==============================================================================================================
        protected override void SetUp(CharacterInstance instance)
        {
            if (instance == null)
            {
                _image.SetAlpha(0);
            }
            else
            {
                _image.SetAlpha(1);
            }

            // This assignment runs in both cases, so a null character also clears the sprite.
            _image.sprite = instance?.Sprite;
        }
    }
}
