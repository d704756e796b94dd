using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.Tools.GUI
{
    /// <summary>
    /// Text written with the sprites of a sprite font: one image per character, made from the glyph prefab under
    /// this object. The Async routines reveal or hide the characters one after the other; the UiAnims routines fade
    /// the whole text in or out. A character the font lacks leaves a blank.
    /// </summary>
    [AddComponentMenu("Rentetor/GUI/SpriteText")]
    public class SpriteText : MonoBehaviour
    {
        [SerializeField] private SpriteFont _font;
        [SerializeField] private Image _glyphPrefab;
        [SerializeField, Min(0f)] private float _characterDelay = 0.05f;
        [SerializeField, Min(0f)] private float _fadeDuration = 0.25f;

        private readonly List<Image> _glyphs = new List<Image>();
        private int _count;
        private bool _visible = true;

        /// <summary>Writes the text at once; it stays shown or hidden as the text before it.</summary>
        public void SetText(string text)
        {
            _count = text?.Length ?? 0;
            while (_glyphs.Count < _count)
            {
                _glyphs.Add(Instantiate(_glyphPrefab, transform));
            }
            for (var i = 0; i < _glyphs.Count; i++)
            {
                var glyph = _glyphs[i];
                if (i < _count)
                {
                    glyph.sprite = _font.GetSprite(text[i]);
                    glyph.enabled = glyph.sprite != null;
                }
                glyph.gameObject.SetActive(i < _count && _visible);
            }
        }

        /// <summary>Shows or hides the whole text at once, fully opaque.</summary>
        public void SetVisibleImmediate(bool visible)
        {
            _visible = visible;
            SetAlpha(1f);
            for (var i = 0; i < _glyphs.Count; i++)
            {
                _glyphs[i].gameObject.SetActive(i < _count && visible);
            }
        }

        /// <summary>Writes the text, then reveals its characters one after the other.</summary>
        public IEnumerator SetTextAsync(string text)
        {
            SetText(text);
            SetVisibleImmediate(false);
            _visible = true;
            for (var i = 0; i < _count; i++)
            {
                _glyphs[i].gameObject.SetActive(true);
                yield return new WaitForSeconds(_characterDelay);
            }
        }

        /// <summary>Hides the characters one after the other, from the last.</summary>
        public IEnumerator HideTextAsync()
        {
            _visible = false;
            for (var i = _count - 1; i >= 0; i--)
            {
                _glyphs[i].gameObject.SetActive(false);
                yield return new WaitForSeconds(_characterDelay);
            }
        }

        /// <summary>Writes the text and fades it in.</summary>
        public IEnumerator ShowTextWithUiAnims(string text)
        {
            SetText(text);
            SetVisibleImmediate(true);
            yield return Fade(0f, 1f);
        }

        /// <summary>Fades the text out, then hides it.</summary>
        public IEnumerator HideTextWithUiAnims()
        {
            yield return Fade(1f, 0f);
            SetVisibleImmediate(false);
        }

        private IEnumerator Fade(float from, float to)
        {
            for (var time = 0f; time < _fadeDuration; time += Time.deltaTime)
            {
                SetAlpha(Mathf.Lerp(from, to, time / _fadeDuration));
                yield return null;
            }
            SetAlpha(to);
        }

        private void SetAlpha(float alpha)
        {
            foreach (var glyph in _glyphs)
            {
                var color = glyph.color;
                color.a = alpha;
                glyph.color = color;
            }
        }
    }
}
