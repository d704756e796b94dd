/*
 * Extension methods that forward a listener or an interactable flag to an LButton only when the
 * button reference is set.
 */
using System;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Null-safe calls on buttons: a missing button is skipped.
    /// </summary>
    public static class EventExtensions
    {
        public static void Listen(this LButton button, Action callback, bool toggle)
        {
            // Unity's overloaded comparison also treats a destroyed button as null, so it is
            // skipped.
            if (button != null)
            {
                button.ListenClick(callback, toggle);
            }
        }

        public static void SafeSetInteractable(this LButton button, bool interactable)
        {
            if (button != null)
            {
                button.Interactable = interactable;
            }
        }
    }
}
