/*
 * Pins a UI RectTransform to the barycentre of the current node range on each LateUpdate. It
 * projects that point, plus a fixed world offset, through the main camera into viewport
 * coordinates and sets both anchors there. The point is not clamped, so the widget can move off
 * screen.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class NodeRangeTargetTransformView : NodeRangeUIView
    {
        [SerializeField] private Vector3 _offset = Vector3.zero;
        [SerializeField] private RectTransform _target;
        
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
            // The camera is captured only on setup, so updates before the first setup do nothing.
            Cam = Camera.main;
            UpdatePosition(instance);
        }

        private void UpdatePosition(NodeRange instance)
        {
            if (instance == null || _target.IsNull() || Cam.IsNull()) return;

            Vector3 worldPosition = GetPosition(instance);
            Vector3 viewportPosition = Cam.WorldToViewportPoint(worldPosition + _offset);
            // The anchors are Vector2, so the projected depth is dropped. Equal min and max
            // anchors together with a zero anchored position put the pivot on the projected point.
            _target.anchorMin = viewportPosition;
            _target.anchorMax = viewportPosition;
            _target.anchoredPosition3D = Vector3.zero;
        }

        private Vector3 GetPosition(System.Collections.Generic.List<Node> nodes)
        {
            // The range's barycentre is the point that gets projected.
            return nodes.Barycentre();
        }

        private void GetCurrentOffset()
        {
            // Copies the target's current anchored position into the offset. SetCurrentOffset
            // writes it back.
            _offset = _target.anchoredPosition3D;
        }

        private void SetCurrentOffset()
        {
            _target.anchoredPosition3D = _offset;
        }
    }
}
