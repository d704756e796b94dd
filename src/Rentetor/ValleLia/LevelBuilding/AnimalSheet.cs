using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A wild animal of the scenery: the prefix of its animations and how close a unit comes
    /// before it flees.
    /// </summary>
    [CreateAssetMenu(fileName = "AnimalSheet", menuName = "ValleLia/LevelBuilding/AnimalSheet")]
    public class AnimalSheet : RentetorScriptableObject
    {
        [SerializeField] private string _animPrefix;
        [SerializeField] private float _hidingDistance = 1.5f;

        public string AnimPrefix => _animPrefix;
        public float HidingDistance => _hidingDistance;
    }
}
