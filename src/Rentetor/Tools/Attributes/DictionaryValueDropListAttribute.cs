using System;
using UnityEngine;

namespace Rentetor.Tools.Attributes
{
    /// <summary>
    /// Inspector hint: the values of a serialized dictionary are picked from a drop list that the generator type
    /// builds. Nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DictionaryValueDropListAttribute : PropertyAttribute
    {
        public readonly Type generatorType;

        public DictionaryValueDropListAttribute(Type generatorType)
        {
            this.generatorType = generatorType;
        }
    }
}
