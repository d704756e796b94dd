/*
 * A pooled screen-space label that tracks a world point and shows text, an icon and a colour
 * gradient. The coroutine Show sets up the label, runs the gradient lerp alongside a fixed display
 * wait, then fades and drifts it, and finally frees both the item and its context to their pools.
 * The plain Show only places the label and starts tracking. While the component is enabled, Update
 * repositions the label through the viewport projection whenever the camera or the tracked point
 * has moved.
 */
using System.Collections;
using DTTools.RentetorTween;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.ValueTarget;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Rentetor.ValleLia.TacticMap
{
    internal class CharacterFeedbackItem : MonoBehaviour, IPoolable
    {
        #region Fields & Properties

        [SerializeField] private RectTransform _rect;
        [SerializeField] private SpriteTarget _iconTarget;
        [SerializeField] private StringTarget _stringTarget;
        [SerializeField] private ColorTarget _colorTarget;
        [SerializeField] private TMP_Text _tmp;
        [SerializeField] private TMP_Text _tmpDropShadow;
        [SerializeField] private SpriteText _spriteText;
        [SerializeField] private TMP_ColorGradient _gradient;
        [SerializeField] private bool _useSpriteText;

        private Vector3 _prevCamPosition;
        private Camera _camera = null;
        private Vector3 _worldPosition;
        private Vector3 _prevWorldPosition;
        #endregion

        #region Voids & Functions
        /// <summary>
        /// Update runs only while enabled: SetUp turns it on, and Prepare and ResetElement turn it
        /// off.
        /// </summary>
        private void Update()
        {
            SetPosition();
        }

        #endregion

        #region Main Behaviour

        public IEnumerator Show(FeedbackContext context)
        {
            SetUp(context.Text, context.Camera, context.WorldPosition, context.Icon);

            // The gradient runs in parallel with the display wait and is awaited last, so Show
            // does not finish before the gradient completes.
            WaitForRentetorCoroutine lerpGradient = CoroutineHelper.StartCoroutine(LerpGradient(context.Config.GradientLerpDuration));

            yield return new RentetorWaitForSeconds(context.Config.FixedDisplayDuration);

            // When this returns, the item and the context have already been freed, so neither may
            // be used after Show ends.
            yield return FadeOutAndLerp(context);

            yield return lerpGradient;
        }

        public void Show(string text, Camera camera, Vector3 worldPosition)
        {
            SetUp(text, camera, worldPosition, null);
        }

        /// <summary>
        /// Projects the label with the given camera before storing it, so the first frame is
        /// already placed. The colour is reset to opaque white because ResetElement leaves it
        /// transparent.
        /// </summary>
        private void SetUp(string text, Camera camera, Vector3 worldPosition, Sprite icon)
        {
            RectTransform rect = _rect;

            rect.ResetLocalRect();
            SetPosition(camera, worldPosition);

            _camera = camera;
            _worldPosition = worldPosition;
            
            _iconTarget.SafeSetValue(icon);

            enabled = true;
            if (_useSpriteText)
            {
                _spriteText.SetText(text);
            }
            else
            {
                _stringTarget.SetValue(text);
            }

            _colorTarget.SetValue(Color.white);
        }

        private IEnumerator FadeOutAndLerp(FeedbackContext context)
        {
            // The wrapper is shared with Hide, which writes the drifting position into it; this
            // loop copies that value each frame until Hide finishes.
            using (PoolableWrapper<Vector3> positionWrapper = PoolableWrapper<Vector3>.Pool())
            {
                WaitForRentetorCoroutine hide = CoroutineHelper.StartCoroutine(Hide(context, positionWrapper));
                while (hide.keepWaiting)
                {
                    _worldPosition = positionWrapper.value;
                    SetPosition();
                    yield return null;
                }
            }

            // Free and remove
            context.Pooler.Free(this);
            StaticPooler.Free(context);
        }

        /// <summary>
        /// The position drift starts at once, and the fade starts after the delay and uses the
        /// remaining drift time. For example, a 1 s drift with a 0.4 s delay fades over 0.6 s; a
        /// delay longer than the drift gives an instant fade.
        /// </summary>
        private IEnumerator Hide(FeedbackContext context, PoolableWrapper<Vector3> positionWrapper)
        {
            float lerpDuration = context.Config.PositionLerpDuration;
            float delayBeforeFade = context.Config.DelayBeforeFadeOut;
            WaitForRentetorCoroutine positionLerp = CoroutineHelper.StartCoroutine(_worldPosition.LerpOffset(context.Config.PositionLerpOffset, lerpDuration, positionWrapper));
            yield return new RentetorWaitForSeconds(delayBeforeFade);
            float fadeDuration = Mathf.Max(0f, lerpDuration - delayBeforeFade);
            yield return _colorTarget.Lerp(fadeDuration, Color.white.SetAlpha(0f));
            yield return positionLerp;
        }

        /// <summary>
        /// Blends each corner from white towards the asset gradient. The final assignment sets the
        /// exact target because the loop stops before lerp reaches 1, and a zero duration skips the
        /// loop entirely.
        /// </summary>
        private IEnumerator LerpGradient(float duration)
        {
            _tmp.colorGradient = new VertexGradient(Color.white);
            _tmp.SafeSetColor(Color.white);
            _tmpDropShadow.SafeSetAlpha(1);
            
            for (float timer = 0; timer < duration; timer += Time.deltaTime)
            {
                float lerp = timer / duration;
                Color topLeft = Color.Lerp(Color.white, _gradient.topLeft, lerp);
                Color topRight = Color.Lerp(Color.white, _gradient.topRight, lerp);
                Color bottomLeft = Color.Lerp(Color.white, _gradient.bottomLeft, lerp);
                Color bottomRight = Color.Lerp(Color.white, _gradient.bottomRight, lerp);
                _tmp.colorGradient = new VertexGradient(topLeft, topRight, bottomLeft, bottomRight);
                yield return null;
            }

            _tmp.colorGradient = new VertexGradient(
                _gradient.topLeft, 
                _gradient.topRight, 
                _gradient.bottomLeft, 
                _gradient.bottomRight
            );
        }

        #endregion

        #region Functions

        private void SetPosition()
        {
            if (_camera.IsNull())
            {
                return;
            }

            // Reprojects only on a change, which avoids a viewport transform every frame while
            // nothing moves.
            if (_camera.transform.position != _prevCamPosition || _worldPosition != _prevWorldPosition)
            {
                SetPosition(_camera, _worldPosition);
            }
        }

        private void SetPosition(Camera camera, Vector3 worldPosition)
        {
            // Using the same viewport point for both anchors pins the rect at that normalized
            // screen position; the depth component is dropped when it is assigned to the anchors.
            Vector3 viewportPosition = camera.WorldToViewportPoint(worldPosition);
            _rect.anchorMin = viewportPosition;
            _rect.anchorMax = viewportPosition;
            _prevCamPosition = camera.transform.position;
        }
        #endregion

        #region ClassMethods

        public void Prepare()
        {
            enabled = false;
        }
        public void ResetElement()
        {
            _spriteText.SetText(null);
            _colorTarget.SetValue(Color.white.SetAlpha(0f));
            _stringTarget.SetValue(null);
            _iconTarget.SetValue(null);
            _rect.ResetLocalRect();
            enabled = false;
        }
        #endregion
    }
}
