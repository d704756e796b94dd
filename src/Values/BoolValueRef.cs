/*
 * Bool field holding a constant or a BoolValue asset; the asset wins.
 */
using System;
using UnityEngine;

namespace Values
{
    [Serializable]
    public class BoolValueRef : ValueReference<bool, BoolValue>
    {
        public BoolValueRef()
        {
        }

        public BoolValueRef(bool value) : base(value)
        {
        }
    }
}
