using UnityEngine;

namespace Rentetor.Tools.Audio
{
    /// <summary>
    /// A sound the game plays through an AudioPlayer, identified by its asset name; it lasts
    /// _duration seconds.
    /// </summary>
    [CreateAssetMenu(fileName = "AudioEvent", menuName = "Rentetor/Audio/AudioEvent")]
    public class AudioEvent : RentetorScriptableObject
    {
        [SerializeField, Min(0)] private float _duration;

        public float Duration => _duration;
    }
}
