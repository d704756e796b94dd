/*
 * Pins a UI rect over a prop on screen. The prop's world position from the offset table, plus a
 * fixed offset, is projected to viewport coordinates and written into the rect's anchors. This
 * runs at set-up and again every late update while the component is enabled and the current prop
 * has an origin.
 */
using Rentetor.Tools;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PropTargetTransformView : PropUiElement
    {
        [SerializeField]
        private Vector3 _offset = Vector3.zero;
        [SerializeField]
        private RectTransform _target;
        [SerializeField]
        private ViewOffsetTable _additionalOffset;

        private void LateUpdate()
        {
            if (Current == null || Current.Origin == null) return;
            UpdatePosition(Current);
        }

        protected override void SetUp(Prop instance)
        {
            // Disabling the component for a null or inactive prop also stops the LateUpdate
            // repositioning.
            enabled = instance != null && instance.Active;
            if (!enabled) return;
            UpdatePosition(instance);
        }

        private void UpdatePosition(Prop instance)
        {
            var addictionalOffset = _additionalOffset.GetWorldPosition(instance);
            var local = CameraUtility.main.WorldToViewportPoint(addictionalOffset + _offset);
            // Setting both anchors to the viewport point (0 to 1 across the screen) and zeroing
            // the anchored position puts the rect's pivot exactly there.
            _target.anchorMin = _target.anchorMax = local;
            _target.anchoredPosition3D = Vector3.zero;
        }

        private void GetCurrentOffset() => _offset = _target.anchoredPosition3D;
        private void SetCurrentOffset() => _target.anchoredPosition3D = _offset;
    }
}
