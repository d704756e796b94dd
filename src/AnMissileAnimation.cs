/*
 * Animates a missile shader for a delayed hit. The missile starts from the hit pivot's elevated
 * position and its direction is sent as an integer index. _missileProgression then rises each
 * frame toward min(_lerpTo, 1). LOOP is disabled before the rise and enabled after it, and only
 * when _loop is set.
 */
using EDirection = Rentetor.ValleLia.Pathfinding.EDirection;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AnMissileAnimation", menuName = "ValleLia/AreaShaderAnimations/AnMissileAnimation")]
    internal class AnMissileAnimation : AreaShaderAnimation
    {
        [SerializeField, Min(0)] private float _lerpTo;
        [SerializeField, Min(0.01f)] private float _lerpSpeed;
        [SerializeField] private bool _loop;

        public override IEnumerator PlayAnim(DelayedHit delayedHit, Material material)
        {
            float lerp = 0;
            // Clamped to at least 0.01 so that the loop condition is eventually met.
            _lerpSpeed = Mathf.Max(0.01f, _lerpSpeed);

            Loop(material, false);

            EDirection direction = delayedHit.direction;
            material.SetVector("_missileStart", delayedHit.pivot.ElevatedPosition);
            material.SetInt("_missileDirection", GetDirection(direction));

            // Each frame adds deltaTime times speed, clamped to 1. A speed of 0.5 at 0.1 s per
            // frame adds 0.05 per frame and needs 20 frames to reach 1.
            while (lerp < Mathf.Min(_lerpTo, 1f))
            {
                lerp += Time.deltaTime * _lerpSpeed;
                lerp = Mathf.Clamp01(lerp);

                material.SetFloat("_missileProgression", lerp);

                yield return Tick.FrameDuration;
            }

            Loop(material, true);
        }
        /// <summary>
        /// Index order is E 0, S 1, W 2, N 3; unlisted directions give 0.
        /// </summary>
        private int GetDirection(EDirection direction)
        {
            return direction switch
            {
                EDirection.N => 3,
                EDirection.E => 0,
                EDirection.S => 1,
                EDirection.W => 2,

                _ => 0,
            };
        }

        /// <summary>
        /// No effect when _loop is off; otherwise it sets LOOP to match toggle.
        /// </summary>
        private void Loop(Material material, bool toggle)
        {
            if (!_loop) return;

            if (toggle) material.EnableKeyword("LOOP");
            else material.DisableKeyword("LOOP");
        }
    }
}
