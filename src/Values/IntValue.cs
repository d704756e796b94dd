/*
 * Asset holding one shared int, created from the Values asset menu.
 */
using UnityEngine;

namespace Values
{
    [CreateAssetMenu(fileName = "IntValue", menuName = "Values/IntValue")]
    public class IntValue : Value<int>
    {
    }
}
