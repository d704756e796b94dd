/*
 * Exposes the current node range as a rectangle provider. It registers itself into a shared
 * provider reference and, on request, computes the range's screen rectangle with the utility's
 * main camera. That rectangle is measured against a screen rectangle taken from another provider,
 * or against the screen's safe area when that provider is missing or fails.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class NodeRangeRectProviderView : NodeRangeUIView, IRectProvider
    {
        [SerializeField] private RectProviderReference _screenRect;
        [SerializeField] private RectProviderReference _reference;
        
        protected override void AdditionnalRegister(bool register)
        {
            base.AdditionnalRegister(register);
            _reference.RegisterObject(this, register);
        }

        /// <summary>
        /// Nothing is prepared on setup; the rectangle is computed each time it is requested.
        /// </summary>
        protected override void SetUp(NodeRange instance)
        {

        }

        public bool TryGetWorldRect(out Rect rect)
        {
            var cam = CameraUtility.main;
            // An empty range or a missing camera gives a default rectangle and false.
            if (Current.IsNullOrEmpty() || cam.IsNull())
            {
                rect = default;
                return false;
            }
            
            var screenArray = _screenRect.SafeGetObject();
            if (screenArray == null || !screenArray.TryGetWorldRect(out var screenRect))
            {
                // The safe area is used as a fallback so a rectangle can still be produced without
                // a screen provider.
                screenRect = Screen.safeArea;
            }
            rect = Current.GetScreenPositionRect(cam, screenRect);
            return true;
        }
    }
}
