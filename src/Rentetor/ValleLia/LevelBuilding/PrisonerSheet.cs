using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// A prisoner: the prefix of its animations, the sound of its rescue and the key of the tile its cell is built
    /// from. The asset name is its id.
    /// </summary>
    [CreateAssetMenu(fileName = "PrisonerSheet", menuName = "ValleLia/LevelBuilding/PrisonerSheet")]
    public class PrisonerSheet : RentetorScriptableObject
    {
        [SerializeField] private string _animationPrefix;
        [SerializeField] private AudioEvent _rescueSfx;
        [SerializeField] private string _tileKey;

        public string UniqueId => name;

        public string AnimationPrefix => _animationPrefix;

        public AudioEvent RescueSfx => _rescueSfx;

        /// <summary>
        /// Addressables key of the tile placed with the prisoner.
        /// </summary>
        public string TileKey => _tileKey;
    }
}
