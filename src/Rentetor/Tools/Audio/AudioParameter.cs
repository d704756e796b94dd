using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// Name of a parameter that audio events are played with (a surface, a weapon, a vehicle...).
    /// </summary>
    [CreateAssetMenu(fileName = "AudioParameter", menuName = "Rentetor/Audio/AudioParameter")]
    public class AudioParameter : RentetorScriptableObject
    {
        [SerializeField] private string _name;

        public string Name => _name;
    }
}
