using System;
using UnityEngine;

namespace Rentetor.Attributes
{
    /// <summary>
    /// Inspector hint: a serialized struct or class is drawn through one of its fields. Nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Class | AttributeTargets.Struct)]
    public class DrawChildPropertyAttribute : PropertyAttribute
    {
        public readonly string childProperty;

        public DrawChildPropertyAttribute(string childProperty)
        {
            this.childProperty = childProperty;
        }
    }
}
