using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.Tools
{
    /// <summary>
    /// Shows a sprite sheet on the sprite renderer or the UI image of its object, one sprite per
    /// tick of the animation clock: looped (SetSpriteSheet), or once then an optional loop
    /// (Play, PlayThenLoop). A sheet played once without a loop stays on its last sprite.
    /// Disabling the component freezes the shown sprite.
    /// </summary>
    [AddComponentMenu("Rentetor/Tools/AnimSprite")]
    public class AnimSprite : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private Image _image;

        private List<Sprite> _sheet;
        private List<Sprite> _loop;
        private bool _looping;
        private int _startFrame;
        /// <summary>
        /// Counts the sheets set, so a routine ends early when another sheet replaces its own.
        /// </summary>
        private int _playId;

        /// <summary>
        /// Loops the sheet from its first sprite; null or empty shows nothing.
        /// </summary>
        public void SetSpriteSheet(List<Sprite> sprites)
        {
            Set(sprites, sprites, true);
        }

        public IEnumerator Play(List<Sprite> sprites)
        {
            return PlayThenLoop(sprites);
        }

        /// <summary>
        /// Plays once and ends after its last sprite; loop (when given) then loops.
        /// </summary>
        public IEnumerator PlayThenLoop(List<Sprite> once, List<Sprite> loop = null)
        {
            Set(once, loop, false);
            int playId = _playId;
            int count = once?.Count ?? 0;
            while (this != null && _playId == playId && Tick.CurrentFrame - _startFrame < count)
            {
                yield return null;
            }
        }

        private void Update()
        {
            if (_sheet == null || _sheet.Count == 0)
            {
                return;
            }

            int frame = Tick.CurrentFrame - _startFrame;
            if (frame >= _sheet.Count)
            {
                if (_looping)
                {
                    frame %= _sheet.Count;
                }
                else if (_loop != null && _loop.Count > 0)
                {
                    // The once sheet has ended: the loop starts where it stopped.
                    _startFrame += _sheet.Count;
                    _sheet = _loop;
                    _looping = true;
                    frame = (Tick.CurrentFrame - _startFrame) % _sheet.Count;
                }
                else
                {
                    frame = _sheet.Count - 1;
                }
            }
            Show(_sheet[frame]);
        }

        private void Set(List<Sprite> sheet, List<Sprite> loop, bool looping)
        {
            _sheet = sheet;
            _loop = loop;
            _looping = looping;
            _startFrame = Tick.CurrentFrame;
            _playId++;
            Show(sheet != null && sheet.Count > 0 ? sheet[0] : null);
        }

        private void Show(Sprite sprite)
        {
            if (_renderer != null)
            {
                _renderer.sprite = sprite;
            }
            if (_image != null)
            {
                _image.sprite = sprite;
            }
        }
    }
}
