/*
 * Keeps a UI RectTransform over the centre of the current node range, holds its anchor inside a
 * viewport clamp rectangle, and sets five boolean targets that say whether the unclamped point is
 * inside, left of, right of, above or below a second arrow rectangle. Each LateUpdate takes the
 * range's barycentre and adds the base offset plus the first zoom offset that matches the zoom
 * value. It projects that point to viewport space with the camera cached at setup, clamps it, and
 * moves both anchors there.
 */
using System;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class NodeRangeRectConstraintView : NodeRangeUIView
    {
        [Header("Offset")]
        [SerializeField] private Vector3 _offset = Vector3.zero;

        [Header("Clamp")]
        [SerializeField] private Rect _viewportClampRect = new Rect(0.2f, 0.2f, 0.6f, 0.6f);
        /// <summary>
        /// By default this covers the whole viewport, so Inside holds while the point is on screen.
        /// </summary>
        [SerializeField] private Rect _arrowRect = new Rect(0f, 0f, 1f, 1f);
        
        [SerializeField] private RectTransform _target;
        [SerializeField] private FloatValue _zoom;
        [SerializeField] private List<SOffset> _offsets;
        
        [Header("Conditions")]
        [SerializeField] private BoolTarget _isInRect;
        [SerializeField] private BoolTarget _leftOfRect;
        [SerializeField] private BoolTarget _rightOfRect;
        [SerializeField] private BoolTarget _aboveRect;
        [SerializeField] private BoolTarget _belowRect;
        
        private Camera Cam
        {
            get;
            set;
        }
        
        private void LateUpdate()
        {
            if (Current.IsNullOrEmpty()) return;
            UpdatePosition(Current);
        }

        protected override void SetUp(NodeRange instance)
        {
            // The camera is captured only here, so position updates before the first setup return
            // early.
            Cam = Camera.main;
            
            UpdatePosition(instance);
        }

        private void UpdatePosition(NodeRange instance)
        {
            if (instance == null || _target.IsNull() || Cam.IsNull()) return;

            var viewportPosition = GetViewportPosition();
            Set(viewportPosition);
        }
        
        private Vector3 GetWorldPosition()
        {
            return Current.Barycentre();
        }
        
        private Vector3 GetViewportPosition()
        {
            Vector3 worldPosition = GetWorldPosition();
            return Cam.WorldToViewportPoint(worldPosition + Offset());
        }
        
        private void Set(Vector3 viewportPosition)
        {
            // Example with the default clamp: viewport (1.3, 0.5, z) becomes (0.8, 0.5, z), and z
            // is kept.
            Vector3 clamped = Clamp(viewportPosition);

            _target.anchorMin = clamped;
            _target.anchorMax = clamped;
            // Both anchors are equal, so zeroing the anchored position puts the pivot exactly on
            // the clamped point.
            _target.anchoredPosition3D = Vector3.zero;

            // The relative position uses the unclamped point, so the side flags show where the
            // range really is even while the widget is held at the clamp edge.
            var pos = GetRelativePosition(viewportPosition);
            SetTargets(pos);
        }

        private void GetCurrentOffset()
        {
            // Copies the target's current anchored position into the base offset. SetCurrentOffset
            // does the reverse.
            _offset = _target.anchoredPosition3D;
        }

        private void SetCurrentOffset()
        {
            _target.anchoredPosition3D = _offset;
        }
        
        private Rect GetClampRect()
        {
            return _viewportClampRect;
        }

        private Vector3 Clamp(Vector3 viewportPos)
        {
            var rect = GetClampRect();
            if (rect.Contains(viewportPos))
                return viewportPos;

            float clampedX = Mathf.Clamp(viewportPos.x, rect.xMin, rect.xMax);
            float clampedY = Mathf.Clamp(viewportPos.y, rect.yMin, rect.yMax);

            return new Vector3(clampedX, clampedY, viewportPos.z);
        }
        
        private enum EPosition
        {
            Inside,
            Left,
            Right,
            Above,
            Below
        }

        private EPosition GetRelativePosition(Vector3 screenPos)
        {
            var rect = _arrowRect;
            // Horizontal tests come first, so a point that is both left and below reports Left.
            if (screenPos.x < rect.xMin) return EPosition.Left;
            if (screenPos.x > rect.xMax) return EPosition.Right;
            if (screenPos.y < rect.yMin) return EPosition.Below;
            if (screenPos.y > rect.yMax) return EPosition.Above;
            return EPosition.Inside;
        }

        private Dictionary<EPosition, BoolTarget> Targets
        {
            get;
            set;
        }
        
        private void SetTargets(EPosition relativePosition)
        {
            // The map is built once on first use and links each position to its target.
            Targets ??= new Dictionary<EPosition, BoolTarget>(5)
            {
                [EPosition.Inside] = _isInRect,
                [EPosition.Left] = _leftOfRect,
                [EPosition.Right] = _rightOfRect,
                [EPosition.Above] = _aboveRect,
                [EPosition.Below] = _belowRect
            };
            
            foreach(var pair in Targets)
            {
                // Every target is written on each update, and exactly one of them gets true.
                pair.Value.SafeSetValueIfChange(pair.Key == relativePosition);
            }
        }
        
        private Vector3 Offset()
        {
            var baseOffset = _offset;
            
            foreach(var zoomOffset in _offsets)
            {
                // With no zoom value no extra offset is added. Otherwise the first entry whose
                // zoom approximately equals it is added and the search stops. For example, zoom 2
                // with an entry (2, (0,1,0)) lifts the point by 1 on y.
                if (_zoom.IsNotNull() && _zoom.GetValue.Approximately(zoomOffset.zoom))
                {
                    baseOffset += zoomOffset.offset;
                    break;
                }
            }
            return baseOffset;
        }
        
        [System.Serializable]
        private struct SOffset
        {
            public float zoom;
            public Vector3 offset;
        }
    }
}
