using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.Tools.ValueTarget
{
    /// <summary>
    /// Tints a set of graphics (images, texts) with the color.
    /// </summary>
    [AddComponentMenu("Rentetor/ValueTarget/ColorTarget")]
    public class ColorTarget : ValueTarget<Color>
    {
        [SerializeField] private List<Graphic> _graphics = new List<Graphic>();

        /// <summary>Moves the color from the current one to the given one over duration seconds.</summary>
        public IEnumerator Lerp(float duration, Color color)
        {
            var start = GetValue();
            for (var time = 0f; time < duration; time += Time.deltaTime)
            {
                SetValue(Color.Lerp(start, color, time / duration));
                yield return null;
            }
            SetValue(color);
        }

        protected override void UpdateTarget(Color value)
        {
            foreach (var graphic in _graphics)
            {
                if (graphic != null)
                {
                    graphic.color = value;
                }
            }
        }
    }
}
