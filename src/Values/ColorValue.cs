/*
 * Asset holding one shared colour, created from the Values asset menu.
 */
using UnityEngine;

namespace Values
{
    [CreateAssetMenu(fileName = "ColorValue", menuName = "Values/ColorValue")]
    public class ColorValue : Value<Color>
    {
    }
}
