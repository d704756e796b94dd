using System.Collections;
using UnityEngine;

namespace Rentetor.Extensions
{
    public static class RendererTweenExtensions
    {
        /// <summary>Fades the renderer's alpha from its current one to the target over the duration (game time).</summary>
        public static IEnumerator LerpAlpha(this SpriteRenderer renderer, float alpha, float duration) =>
            renderer.Lerp(renderer.color.SetAlpha(alpha), duration);
    }
}
