using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A cell on the side of a room where it joins the room next to it in direction: two rooms are
    /// placed so that their first anchors facing each other are neighbours.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/RoomAnchor")]
    public class RoomAnchor : MonoBehaviour
    {
        public EDirection direction;
    }
}
