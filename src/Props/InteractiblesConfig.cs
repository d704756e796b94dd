/*
 * Serialized config holding one delay value, 0.3 by default, which is read through
 * DelayBeforeActivation.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [System.Serializable]
    public class InteractiblesConfig
    {
        [SerializeField] private float _delayBetweenActivations = 0.3f;
        public float DelayBeforeActivation => _delayBetweenActivations;
    }
}
