using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// An exit square of a room, leading in direction (None for any).
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/ExitZoneNode")]
    public class ExitZoneNode : MonoBehaviour
    {
        public bool isOdd;
        public EDirection direction;
    }
}
