/*
 * Picks the sprite shown for a prop from its tile.
 */
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropSpriteView : PropUiElement
    {
        [SerializeField] TileSpriteTable _table;
        [SerializeField] SpriteTarget _target;

        //----------------------------------------------------------------------------------------------------
        
        protected override void SetUp(Prop instance)
        {
            Tile tile = instance?.Tile;

            // No prop or no tile clears the sprite.
            if (tile.IsNull())
            {
                _target.SafeSetValue(null);
                return;
            }

            // Without a table the tile's own sprite is used. With a table, only tiles listed in it
            // get a sprite, and unlisted tiles get null rather than their own sprite.
            if (_table.IsNull())
            {
                _target.SafeSetValue(tile.sprite);
                return;
            }

            if (_table.TryGetValue(tile, out Sprite sprite))
            {
                _target.SafeSetValue(sprite);
                return;
            }
            
            _target.SafeSetValue(null);
        }
    }
}
