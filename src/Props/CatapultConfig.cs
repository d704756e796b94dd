/*
 * Serialized timing settings read by Catapult: the jump duration to the prop, default 0.5, and how
 * many jump animation frames to skip, default 5.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [System.Serializable]
    public class CatapultConfig
    {
        public float JumpDuration => _jumpDuration;
        public int JumpAnimFramesToSkip => _jumpAnimFramesToSkip;

        [UnityEngine.SerializeField] private float _jumpDuration = .5f;
        [UnityEngine.SerializeField] private int _jumpAnimFramesToSkip = 5;
    }
}
