/*
 * A sprite range asset with a helper that inverts both flip flags on every sprite of every rule.
 */
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "SpriteRangeValue.value.asset", menuName = "ValleLia/TacticMap/View/SpriteRangeValue")]
    internal class SpriteRangeValue : Value<SpriteRange>
    {
        private void FlipAll()
        {
            foreach (SpriteRule rule in GetValue.Rules)
            {
                using var pool = PoolableList<SSprite>.Pool(out var sprites);
                // The pooled list holds references to the rule's own sprites, so toggling here
                // changes the stored sprites; running the helper twice restores them.
                rule.FillSprites(sprites);
                foreach (SSprite sprite in sprites)
                {
                    sprite.flipX = !sprite.flipX;
                    sprite.flipY = !sprite.flipY;
                }
            }
        }
    }
}
