/*
 * Shows the icon of the current status, looked up in a sprite table. An empty slot, or a status
 * with no entry in the table, sets the sprite to null.
 */
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
namespace Rentetor.ValleLia.TacticMap.Statuses
{
    [AddComponentMenu("ValleLia/Statuses/StatusSpriteView")]
    internal class StatusSpriteView : StatusUiElement
	{
		[SerializeField] private StatusSpriteTable _table;
		[SerializeField] private SpriteTarget _sprite;

		protected override void SetUp(Status instance)
		{
			if (instance.IsNull() || !_table.TryGetValue(instance, out Sprite sprite))
			{
				_sprite.SafeSetValue(null);
				return;
			}

			_sprite.SafeSetValue(sprite);
		}
	}
}
