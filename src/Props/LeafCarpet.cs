/*
 * Defines a leaf carpet prop module. When something drops onto it, it plays a landing sound from a
 * serialized config and a fall animation; it also supplies jump animation settings.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props
{
    [System.Serializable]
    public class LeafCarpetConfig
    {
        public enum EAudio
        {
            Land
        }

        [Header("Audio")]
        [SerializeField] AudioPlayer _audioPlayer = null;
        [SerializeField] AudioEvent _landSfx = null;

        public void PlaySfx(PropModule prop, EAudio audio)
        {
            var sfx = GetSfx(audio);
            _audioPlayer.SafePlay(sfx, prop.Origin.ElevatedPosition);
        }

        /// <summary>
        /// Every EAudio value maps to the land sound through the default branch.
        /// </summary>
        AudioEvent GetSfx(EAudio audio)
        {
            switch(audio)
            {
                default:
                    return _landSfx;
            }
        }
    }
    public class LeafCarpet : PropModule, IDrop, IJump
    {
        LeafCarpetConfig _config;
        List<Sprite> _fallAnim;
        int _waitForFramesAfterJump;

        public LeafCarpet(LeafCarpetConfig config, List<Sprite> fallAnim, int waitForFrames)
        {
            _config = config;
            _fallAnim = fallAnim;
            _waitForFramesAfterJump = waitForFrames;
        }

        public override string ToString()
        {
            return "Leaf Carpet";
        }

        /// <summary>
        /// Plays the land sound first, then waits for the fall animation.
        /// </summary>
        public IEnumerator OnDrop()
        {
            _config.PlaySfx(this, LeafCarpetConfig.EAudio.Land);
            yield return _prop.PlayAnim(_fallAnim, true);
        }

        /// <summary>
        /// Returns a pooled context with no animation override and the configured frame wait after
        /// the jump ends.
        /// </summary>
        public JumpAnimationContext GetJumpAnimationContext()
        {
            var context = StaticPooler<JumpAnimationContext>.Get();
            context.jumpAnimOverride.animationOverride = string.Empty;
            context.jumpAnimOverride.waitAfterJumpEnd = _waitForFramesAfterJump;
            return context;
        }
    }
}
