using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// The point of a room the camera looks at, on a node of odd elevation when OddElevation is
    /// set.
    /// </summary>
    [AddComponentMenu("ValleLia/LevelBuilding/FocusPoint")]
    public class FocusPoint : MonoBehaviour
    {
        [SerializeField] private bool _oddElevation;

        public bool OddElevation => _oddElevation;
    }
}
