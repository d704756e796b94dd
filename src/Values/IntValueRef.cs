/*
 * Int field holding a constant or an IntValue asset; the asset wins.
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class IntValueRef : ValueReference<int, IntValue>
    {
        public IntValueRef()
        {
        }

        public IntValueRef(int value) : base(value)
        {
        }
    }
}
