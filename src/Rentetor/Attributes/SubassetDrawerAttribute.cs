using System;
using UnityEngine;

namespace Rentetor.Attributes
{
    /// <summary>
    /// Inspector hint: the field's asset is drawn and created as a sub-asset of the owner, named with AssetName.
    /// Nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class SubassetDrawerAttribute : PropertyAttribute
    {
        public string AssetName { get; set; }
    }
}
