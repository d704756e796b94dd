/*
 * Animates a laser shader for a delayed hit. Unlike the pivot-based lasers, it starts from the
 * serialized _roomCenter, and only the direction comes from the hit. _laserProgression then rises
 * each frame toward min(_lerpTo, 1), with LOOP off during the rise and on afterward when _loop is
 * set.
 */
using EDirection = Rentetor.ValleLia.Pathfinding.EDirection;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.Tools;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AnDeathRayAnimation", menuName = "ValleLia/AreaShaderAnimations/JkLaserAnimation")]
    internal class JkLaserAnimation : AreaShaderAnimation
    {
        /// <summary>
        /// Sent unchanged as _laserStart on every play, whatever the hit's position.
        /// </summary>
        [SerializeField] private Vector4 _roomCenter = Vector4.zero;
        [SerializeField, Min(0)] private float _lerpTo;
        [SerializeField, Min(0.01f)] private float _lerpSpeed;
        [SerializeField] private bool _loop;

        public override IEnumerator PlayAnim(DelayedHit delayedHit, Material material)
        {
            float lerp = 0;
            // Clamped so that each frame adds a positive step and the loop terminates.
            _lerpSpeed = Mathf.Max(0.01f, _lerpSpeed);

            Loop(material, false);

            material.SetVector("_laserStart", _roomCenter);
            material.SetInt("_laserDirection", GetDirection(delayedHit.direction));

            // Stops once lerp reaches min(_lerpTo, 1), possibly overshooting _lerpTo by up to one
            // step.
            while (lerp < Mathf.Min(_lerpTo, 1f))
            {
                lerp += Time.deltaTime * _lerpSpeed;
                lerp = Mathf.Clamp01(lerp);

                material.SetFloat("_laserProgression", lerp);

                yield return Tick.FrameDuration;
            }

            Loop(material, true);
        }

        /// <summary>
        /// E, S, W and N give 0 to 3 in that order; any other value gives 0.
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
        /// Leaves the material untouched unless _loop is set.
        /// </summary>
        private void Loop(Material material, bool toggle)
        {
            if (!_loop) return;

            if (toggle) material.EnableKeyword("LOOP");
            else material.DisableKeyword("LOOP");
        }
    }
}
