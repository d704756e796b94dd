using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A node a switch controls: a switch standing on a point acts on every other point with the
    /// same id.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/InteractionPoint")]
    public class InteractionPoint : MonoBehaviour
    {
        public string id;
    }
}
