using System;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// Inspector hint: the string is a format whose [TAGS] are filled from a context when it is shown. Nothing at
    /// run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ContextualizedTextAttribute : PropertyAttribute
    {
    }
}
