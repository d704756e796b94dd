// Stand-in for UnityEngine.AnimationCurve: keys evaluated by Hermite interpolation, as the editor's curves are.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Unlike Unity, where keys is a property that returns a copy, this is a public field, so
        /// changing an element here changes the curve at once.
        /// </summary>
        public Keyframe[] keys;

        public AnimationCurve()
        {
            keys = Array.Empty<Keyframe>();
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? Array.Empty<Keyframe>();
        }

        public int length => keys.Length;

        /// <summary>
        /// Value at a time; before the first key and after the last the curve holds the end values.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            var last = keys[keys.Length - 1];
            if (time >= last.time)
            {
                return last.value;
            }
            var i = 1;
            while (keys[i].time < time)
            {
                i++;
            }
            var k0 = keys[i - 1];
            var k1 = keys[i];
            var dt = k1.time - k0.time;
            var t = (time - k0.time) / dt;
            var t2 = t * t;
            var t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value
                   + (t3 - 2f * t2 + t) * dt * k0.outTangent
                   + (-2f * t3 + 3f * t2) * k1.value
                   + (t3 - t2) * dt * k1.inTangent;
        }
    }
}
