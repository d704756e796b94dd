/*
 * Holds the tactic map camera's tuning as an asset: movement speeds, pointer edge panning, bounds
 * padding, zoom timing and PPU steps, a temporary node lock duration and focus frame skipping.
 * Several settings are FloatValueRef or BoolValueRef fields that the accessors convert to plain
 * float or bool values. Some accessors derive a value rather than return the field as-is. GetPPU
 * steps through the valid PPU list one position per zoom action, and MaxDezoomPPU picks the
 * smallest value in that list.
 */
using Rentetor.Tools;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    [SafeInitializeOnLoad]
    [CreateAssetMenu(fileName = "TacticMapCameraConfiguration", menuName = "ValleLia/TacticMap/TacticMapCameraConfiguration")] 
    internal class TacticMapCameraConfiguration : RentetorScriptableObject
    {
        #region Inspector

        [Header("Camera movement")] 
        [SerializeField] private FloatValueRef _moveSpeedByTarget = new (1f);
        [SerializeField] private FloatValueRef _moveSpeedByPointer = new (1f);
        [SerializeField] private FloatValueRef _moveSpeedByInput = new (1f);
        [SerializeField] private FloatValueRef _moveSpeedByDrag = new (1);
        
        [SerializeField] private BoolValueRef _pointerEdgePanningActive = new (true);
        [SerializeField] private FloatValueRef _pointerEdgePanningInPercent = new (0.09f);
        [SerializeField] private FloatValueRef _pointerEdgePanningMinimumDuration = new (0.3f);

        [SerializeField] private BoolValueRef _snapWhenWeDontMove = new (false);
        
        [Header("Padding")] 
        [SerializeField] private int _boundsOffset = 5;
        
        [Header("Zoom")]
        [SerializeField] private float _zoomDuration = 0.3f;
        [SerializeField] private int _ppu = 68;
        [SerializeField] private int[] _validPpus = default;
        
        [SerializeField] private float _temporaryNodeLockDuration = 1f;
        
        [Header("Focus")]
        [SerializeField] private int _focusFramesSkip = 3;
        
        #endregion

        // ==============================================================================================================
        #region Accessors

        internal int BoundsOffset => _boundsOffset;
        /// <summary>
        /// Turns a speed into a smoothing time by taking its inverse: a speed of 2 gives 0.5 and a
        /// speed of 4 gives 0.25. A zero or negative speed falls back to 1 instead of dividing by
        /// zero.
        /// </summary>
        internal float SmoothTime => _moveSpeedByTarget > 0 ? 1.0f / _moveSpeedByTarget : 1;
        internal float ZoomDuration => _zoomDuration;
        internal bool SnapWhenWeDontMove => _snapWhenWeDontMove;

        internal int PPU => _ppu;
        internal float MoveSpeedByPointer => _moveSpeedByPointer;
        internal float MoveSpeedByInput => _moveSpeedByInput;
        internal float MoveSpeedByDrag => _moveSpeedByDrag;
        
        /// <summary>
        /// When edge panning is switched off, callers get a zone of 0 percent rather than a
        /// separate flag. With it on, the default of 0.09 is returned unchanged.
        /// </summary>
        internal float PointerEdgePanningZoneInPercent => _pointerEdgePanningActive ? _pointerEdgePanningInPercent : 0;
        internal float PointerEdgePanningMinimumDuration => _pointerEdgePanningMinimumDuration;
        
        internal float TemporaryNodeLockDuration => _temporaryNodeLockDuration;

        internal int FocusFramesSkip => _focusFramesSkip;

        #endregion

        // ==============================================================================================================
        #region Internal

        internal int GetPPU(int currentPPU, bool zoomIn)
        {
            // An unset list, or a current PPU that is not in the list, returns the default PPU
            // instead of stepping.
            if (_validPpus.IsNullOrEmpty() || !_validPpus.Contains(currentPPU))
                return PPU;

            // Steps by list position, not by value. With the list {34, 68, 136} and a current PPU
            // of 68, zooming in returns 136 and zooming out returns 34.
            int index = _validPpus.IndexOf(currentPPU);
            int indexNext = zoomIn ? index + 1 : index - 1;
            // Past either end the zoom stays at that end.
            return _validPpus.SafeGet(Mathf.Clamp(indexNext, 0, _validPpus.Length - 1));
        }

        /// <summary>
        /// Scans every entry rather than trusting the list order, so {68, 34, 136} gives 34. It
        /// starts from the first entry so that any smaller value replaces it.
        /// </summary>
        internal int MaxDezoomPPU()
        {
            int max = _validPpus.SafeGet(0);
            
            foreach (var value in _validPpus)
            {
                if (value < max)
                    max = value;
            }

            return max;
        }

        #endregion
    } 
}
