/*
 * Pins a rect to the screen position of the shown miner's node. It updates once in SetUp and then
 * every frame in LateUpdate.
 */
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class MinerTargetTransformView : MinerInstanceUiElement
    {
        [SerializeField] private Vector3 _offset = Vector3.zero;
        [SerializeField] private RectTransform _target;

        private void LateUpdate()
        {
            if (Current == null)
            { return; }

            UpdatePosition(Current);
        }

        protected override void SetUp(MinerInstance instance)
        {
            // The component is enabled only while a miner is shown, so LateUpdate stops running
            // otherwise.
            enabled = instance != null;

            if (!enabled)
            { return; }

            UpdatePosition(instance);
        }

        private void UpdatePosition(MinerInstance instance)
        {
            Vector3 position = instance.CurrentNode.ElevatedPosition;

            // Viewport coordinates span 0 to 1, the same range as anchors. Equal min and max
            // anchors with a zero anchored position put the pivot on that point, so (0.5, 0.5)
            // centres it.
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
