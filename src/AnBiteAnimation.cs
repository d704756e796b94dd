/*
 * Animates a bite shader for a delayed hit. It sets the bite center to the hit origin's elevated
 * position, then raises _biteProgression each frame until it reaches min(_lerpTo, 1).
 */
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AnBiteAnimation", menuName = "ValleLia/AreaShaderAnimations/AnBiteAnimation")]
    internal class AnBiteAnimation : AreaShaderAnimation
    {
        [SerializeField, Min(0)] private float _lerpTo;
        [SerializeField, Min(0.01f)] private float _lerpSpeed;
        [SerializeField] private bool _loop;

        public override IEnumerator PlayAnim(DelayedHit delayedHit, Material material)
        {
            float lerp = 0;
            // Clamped so that lerp always grows; at a speed of zero the loop below would never
            // end.
            _lerpSpeed = Mathf.Max(0.01f, _lerpSpeed);

            Loop(material, false);

            material.SetVector("_biteCenter", delayedHit.origin.ElevatedPosition);

            // With _lerpTo at 0 the body never runs. For example, a speed of 2 at 0.02 s per frame
            // adds 0.04 per frame and reaches 1 after 25 frames.
            while (lerp < Mathf.Min(_lerpTo, 1f))
            {
                lerp += Time.deltaTime * _lerpSpeed;
                lerp = Mathf.Clamp01(lerp);

                material.SetFloat("_biteProgression", lerp);

                yield return Tick.FrameDuration;
            }

            Loop(material, true);
        }

        /// <summary>
        /// Does nothing unless _loop is set; LOOP is held off during the rise and switched on once
        /// it ends.
        /// </summary>
        private void Loop(Material material, bool toggle)
        {
            if (!_loop) return;

            if (toggle) material.EnableKeyword("LOOP");
            else material.DisableKeyword("LOOP");
        }
    }
}
