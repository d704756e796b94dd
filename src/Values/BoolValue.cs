/*
 * Asset holding one shared bool, created from the Values asset menu.
 */
using UnityEngine;

namespace Values
{
    [CreateAssetMenu(fileName = "BoolValue", menuName = "Values/BoolValue")]
    public class BoolValue : Value<bool>
    {
    }
}
