using System;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.Fx
{
    /// <summary>
    /// Shakes its object's position by random offsets of up to intensity, for duration seconds.
    /// Each step removes the previous offset before adding the next, so a transform moved by
    /// something else during the shake keeps that move; the offset is removed at the end.
    /// </summary>
    [AddComponentMenu("ValleLia/Fx/CamShake")]
    public class CamShake : MonoBehaviour
    {
        /// <summary>
        /// Shakes the main camera (nothing without one).
        /// </summary>
        public static IEnumerator Shake(float intensity, float duration)
        {
            Camera camera = Camera.main;
            if (camera == null)
            {
                yield break;
            }
            CamShake shake = camera.GetComponent<CamShake>();
            if (shake == null)
            {
                shake = camera.gameObject.AddComponent<CamShake>();
            }
            yield return shake.PerformShake(intensity, duration, true, true, true);
        }

        /// <summary>
        /// horizontal and vertical pick the shaken axes; with fadeOut the intensity falls to zero
        /// over the duration. onStep runs after each move.
        /// </summary>
        public IEnumerator PerformShake(float intensity, float duration, bool horizontal, bool vertical, bool fadeOut, Action onStep = null)
        {
            Vector3 offset = Vector3.zero;
            float timer = 0f;
            while (timer < duration && this != null)
            {
                float strength = fadeOut ? intensity * (1f - timer / duration) : intensity;
                Vector3 next = new Vector3(
                    horizontal ? UnityEngine.Random.Range(-strength, strength) : 0f,
                    vertical ? UnityEngine.Random.Range(-strength, strength) : 0f,
                    0f);
                transform.position += next - offset;
                offset = next;
                onStep?.Invoke();
                yield return null;
                timer += Time.deltaTime;
            }

            if (this != null)
            {
                transform.position -= offset;
                onStep?.Invoke();
            }
        }
    }
}
