using System.Collections;
using UnityEngine;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Fades a canvas group in (to fully opaque) or out (to fully transparent) over a duration. The component is
    /// enabled while a fade runs and disables itself when it ends, so callers can wait on <c>enabled</c>. A fade asked
    /// while the object is inactive is applied at once.
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/CanvasFade")]
    public class CanvasFade : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _group;
        [SerializeField, Min(0f)] private float _duration = 0.25f;
        [SerializeField] private bool _visible = true;

        /// <summary>Whether the group is, or is fading to, visible.</summary>
        public bool Visible => _visible;

        public void Fade(bool visible)
        {
            _visible = visible;
            if (!gameObject.activeInHierarchy || _duration <= 0f)
            {
                _group.alpha = Target;
                enabled = false;
                return;
            }
            enabled = true;
        }

        public void FadeIn() => Fade(true);

        public void FadeOut() => Fade(false);

        /// <summary>Fades in, then out, each time waiting for the fade to end.</summary>
        public IEnumerator FadeInAndOut()
        {
            FadeIn();
            while (enabled)
            {
                yield return null;
            }
            FadeOut();
            while (enabled)
            {
                yield return null;
            }
        }

        private float Target => _visible ? 1f : 0f;

        private void Update()
        {
            _group.alpha = Mathf.MoveTowards(_group.alpha, Target, Time.deltaTime / _duration);
            if (Mathf.Approximately(_group.alpha, Target))
            {
                _group.alpha = Target;
                enabled = false;
            }
        }
    }
}
