/*
 * Keeps a rect over the screen position of the shown prisoner's node. It updates in SetUp and in
 * every LateUpdate while the prisoner has a node.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class PrisonerTargetTransformView : PrisonerInstanceUiElement
    {
        [SerializeField] private Vector3 _offset = Vector3.zero;
        [SerializeField] private RectTransform _target;

        private void LateUpdate()
        {
            if (Current.IsNull() || Current.CurrentNode == null)
            { return; }

            UpdatePosition(Current);
        }

        protected override void SetUp(PrisonerInstance instance)
        {
            // The component is disabled when there is no prisoner or the prisoner has no current
            // node, which also stops LateUpdate.
            enabled = instance.IsNotNull() && instance.CurrentNode != null;

            if (!enabled)
            { return; }

            UpdatePosition(instance);
        }

        private void UpdatePosition(PrisonerInstance instance)
        {
            if (instance.IsNull() || instance.CurrentNode == null)
            { return; }

            Vector3 position = instance.CurrentNode.ElevatedPosition;

            // The offset is added in world space before projecting. The viewport result becomes
            // both anchors, so the pivot sits on that point.
            Vector3 screenPosition = Rentetor.Tools.CameraUtility.main.WorldToViewportPoint(position + _offset);
            _target.anchorMin = screenPosition;
            _target.anchorMax = screenPosition;
            _target.anchoredPosition3D = Vector3.zero;
        }

        private void GetCurrentOffset()
        {
            _offset = _target.anchoredPosition3D;
        }

        private void SetCurrentOffset()
        {
            _target.anchoredPosition3D = _offset;
        }
    }
}
