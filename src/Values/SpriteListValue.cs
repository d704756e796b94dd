using UnityEngine;

namespace Values
{
    /// <summary>
    /// Asset holding a list of sprites (the frames of an animation).
    /// </summary>
    [CreateAssetMenu(fileName = "SpriteListValue", menuName = "Values/SpriteListValue")]
    public class SpriteListValue : ListValue<Sprite>
    {
    }
}
