/*
 * Shows the icon for the weapon's system from a sprite table on an Image, and hides it by zero
 * alpha when the weapon, its sheet, the table entry or the sprite is missing.
 */
using Rentetor.ValleLia.Weapons;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponImageView : WeaponInstanceUiElement
    {
        [SerializeField] private WeaponSystemSpriteTable _iconsTable;
        [SerializeField] private Image _image;

        protected override void SetUp(WeaponInstance instance)
        {
            if (!_iconsTable.TryGetValue(instance?.Sheet?.System, out Sprite sprite) || sprite == null)
            {
                _image.sprite = null;
                _image.SafeSetAlpha(0f);
                return;
            }


            _image.sprite = sprite;
            _image.SafeSetAlpha(1f);
        }
    }
}
