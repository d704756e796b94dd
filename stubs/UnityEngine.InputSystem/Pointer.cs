// Stand-in for the Input System's pointer devices (UnityEngine.InputSystem): Pointer and Mouse, with the screen
// position the host sets.
namespace UnityEngine.InputSystem
{
    public class Pointer
    {
        /// <summary>The pointer in use: the mouse.</summary>
        public static Pointer current => Mouse.current;

        /// <summary>The pointer's position in screen pixels.</summary>
        public Vector2Control position { get; } = new Vector2Control();

        /// <summary>Host: moves the pointer to a screen position.</summary>
        public void SetPosition(Vector2 screenPosition)
        {
            position.Set(screenPosition);
        }
    }

    public class Mouse : Pointer
    {
        public static new Mouse current { get; } = new Mouse();
    }

    /// <summary>A control holding a 2D value, as a pointer's position.</summary>
    public class Vector2Control
    {
        private Vector2 _value;

        public Vector2 ReadValue() => _value;

        internal void Set(Vector2 value)
        {
            _value = value;
        }
    }
}
