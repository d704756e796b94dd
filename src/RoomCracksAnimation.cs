/*
 * Plays a crack effect for a delayed hit. It sets _areaElevation to the lowest non-negative node
 * height in the hit, enables START, animates _cracksProgression to 1 along _lerpCurve over
 * _progressionDuration, and then disables START.
 */
using System.Collections;
using Rentetor.ValleLia.TacticMap.Attack;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    public class RoomCracksAnimation : AreaShaderAnimation
    {
        [SerializeField] private CurveValueRef _lerpCurve;
        [SerializeField] private float _progressionDuration = 0.5f;

        public override IEnumerator PlayAnim(DelayedHit delayedHit, Material material)
        {
            material.EnableKeyword("START");

            int progressionId = Shader.PropertyToID("_cracksProgression");
            int elevationId = Shader.PropertyToID("_areaElevation");

            int lowestElevation = GetLowestElevation(delayedHit);
            // The integer height is sent to the shader as a float.
            material.SetFloat(elevationId, lowestElevation);

            yield return material.LerpFloat(progressionId, 1, _progressionDuration, _lerpCurve);

            material.DisableKeyword("START");
        }

        private int GetLowestElevation(DelayedHit delayedHit)
        {
            // 100 is both the starting bound and the fallback: with no nodes, or none whose z is
            // between 0 and 99, the result is 100. For example, heights 3, 1 and -1 give 1,
            // because negative values are skipped.
            int lowestElevation = 100;

            foreach (var node in delayedHit.nodes)
                if (node.z < lowestElevation && node.z >= 0)
                    lowestElevation = node.z;

            return lowestElevation;
        }
    }
}
