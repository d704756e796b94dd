// Stand-in for Odin Inspector's attributes (Sirenix.OdinInspector): they only shape the editor's inspector, so here
// they hold their arguments and do nothing at run time.
using System;

namespace Sirenix.OdinInspector
{
    /// <summary>How an inline editor shows the object field of the referenced asset.</summary>
    public enum InlineEditorObjectFieldModes
    {
        Boxed,
        Foldout,
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition)
        {
            Condition = condition;
        }

        public string Condition { get; }

        public bool Animate { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName)
        {
            GroupName = groupName;
        }

        public string GroupName { get; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
    public class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string tab)
        {
            Tab = tab;
        }

        public string Tab { get; }
    }

    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class InlineEditorAttribute : Attribute
    {
        public InlineEditorAttribute(InlineEditorObjectFieldModes objectFieldMode = InlineEditorObjectFieldModes.Boxed)
        {
            ObjectFieldMode = objectFieldMode;
        }

        public InlineEditorObjectFieldModes ObjectFieldMode { get; }
    }

    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class InlinePropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class HideLabelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class DisableContextMenuAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All, Inherited = true)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    /// <summary>Marks a method the inspector shows as a button; nothing calls it at run time.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = true)]
    public class ButtonAttribute : Attribute
    {
    }
}
