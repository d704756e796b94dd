using UnityEngine;

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// Table of sprites (icons) by key; a key without its own sprite gets the fallback sprite, when one is set.
    /// </summary>
    public abstract class SpriteTable<T> : ValueTable<T, Sprite>
    {
        [SerializeField] private Sprite _fallback;

        protected override bool TryGetFallBack(T key, out Sprite value)
        {
            value = _fallback;
            return _fallback != null;
        }
    }
}
