/*
 * Looks up the icon for a weapon's system in a sprite table and pushes it to a sprite target, with
 * a bool target saying whether an icon was found.
 */
using Rentetor.ValleLia.Weapons;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Weapons.UI
{
    internal class WeaponInstanceImageView : WeaponInstanceUiElement
    {
        [SerializeField] private WeaponSystemSpriteTable _iconsTable;
        [SerializeField] private SpriteTarget _targetSprite;
        [SerializeField] private BoolTarget _hasSprite;

        protected override void SetUp(WeaponInstance instance)
        {
            // A missing weapon, sheet, table entry or sprite all count as no icon.
            if (!_iconsTable.TryGetValue(instance?.Sheet?.System, out Sprite sprite) || sprite == null)
            {
                // The flag is cleared before the sprite and set only after it, so it is true only
                // once a sprite is set.
                _hasSprite.SafeSetValue(false);
                _targetSprite.SafeSetValue(null);
                return;
            }


            _targetSprite.SafeSetValue(sprite);
            _hasSprite.SafeSetValue(true);
        }
    }
}
