/*
 * Asset holding one shared float, created from the Values asset menu.
 */
using UnityEngine;

namespace Values
{
    [CreateAssetMenu(fileName = "FloatValue", menuName = "Values/FloatValue")]
    public class FloatValue : Value<float>
    {
    }
}
