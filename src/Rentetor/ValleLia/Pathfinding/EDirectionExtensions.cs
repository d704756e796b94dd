using UnityEngine;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Turns of a direction on the screen (None stays None), and the direction of a graph offset.
    /// </summary>
    public static class EDirectionExtensions
    {
        /// <summary>
        /// Direction of the main axis of the offset (x and y); on a diagonal tie the x axis wins.
        /// None for no offset.
        /// </summary>
        public static EDirection GetDirection(this Vector3Int offset)
        {
            if (offset.x == 0 && offset.y == 0)
            {
                return EDirection.None;
            }
            if (Mathf.Abs(offset.x) >= Mathf.Abs(offset.y))
            {
                return offset.x > 0 ? EDirection.Up : EDirection.Down;
            }
            return offset.y > 0 ? EDirection.Right : EDirection.Left;
        }

        public static EDirection Reverse(this EDirection direction)
        {
            return Turn(direction, 2);
        }

        public static EDirection RotateClockwise(this EDirection direction)
        {
            return Turn(direction, 1);
        }

        public static EDirection RotateCounterClockwise(this EDirection direction)
        {
            return Turn(direction, 3);
        }

        private static EDirection Turn(EDirection direction, int quarterTurns)
        {
            if (direction == EDirection.None)
            {
                return EDirection.None;
            }

            return (EDirection)(((int)direction - 1 + quarterTurns) % 4 + 1);
        }
    }
}
