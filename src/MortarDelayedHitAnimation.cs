/*
 * Plays a two-phase shader effect for a delayed hit. PlayAnim enables START, animates
 * _effectProgression to 1 over _progressionDuration along _lerpCurve, and then disables START.
 * EndAnim enables FINISH, resets progression to 0 and animates it to 1 again. EndAnim is not on
 * the base class, so callers need this concrete type to run it.
 */
using System.Collections;
using UnityEngine;
using Rentetor.ValleLia.TacticMap.Attack;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "AnBiteAnimation", menuName = "ValleLia/AreaShaderAnimations/AnBiteAnimation")]
    internal class MortarDelayedHitAnimation : AreaShaderAnimation
    {
        [SerializeField] private CurveValueRef _lerpCurve;
        [SerializeField] private float _progressionDuration = 0.5f;

        public override IEnumerator PlayAnim(DelayedHit delayedHit, Material material)
        {
            material.EnableKeyword("START");

            int progressionId = Shader.PropertyToID("_effectProgression");

            yield return material.LerpFloat(progressionId, 1, _progressionDuration, _lerpCurve);

            material.DisableKeyword("START");
        }

        public IEnumerator EndAnim(DelayedHit delayedHit, Material material)
        {
            int progressionId = Shader.PropertyToID("_effectProgression");
            material.EnableKeyword("FINISH");
            // Reset to 0 so that the finish phase starts from zero, whatever value the start phase
            // left.
            material.SetFloat(progressionId, 0);

            yield return material.LerpFloat(progressionId, 1, _progressionDuration, _lerpCurve);
        }
    }
}
