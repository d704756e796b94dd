using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Inspector hint: the field's asset is picked with its localized name shown. Nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EasyLocalizeAttribute : PropertyAttribute
    {
    }
}
