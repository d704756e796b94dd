// Stand-in for Localization's DisplayNameAttribute (UnityEngine.Localization): the name and icon the editor shows for a
// persistent variable type; nothing at run time.
using System;

namespace UnityEngine.Localization
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name, string iconPath = null)
        {
            Name = name;
            IconPath = iconPath;
        }

        public string Name { get; }

        public string IconPath { get; }
    }
}
