/*
 * Shows a bobbing icon on a character that is a corpse and visible. SetUp fades the canvas group
 * in or out and, only when that visibility changes, registers or unregisters OnTick with Tick.
 * Each tick advances the Anim enumerator by one step, which moves the animated root up and down.
 * The enumerator is created once and kept, so after being unregistered the bob resumes where it
 * stopped. A hovered-node change calls ResetCurrent, and unregistering the element also removes
 * the tick callback.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using System.Collections;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    // ************************************
    internal class CorpseIconView : CharacterInstanceUiElement
    {
        //_variables
        #region Variables
        [SerializeField] private CanvasFade _group;
        [SerializeField] private RectTransform _animatableRoot;
        [SerializeField] private Vector2 _animMovementRange = new Vector2(0, 25);
        [SerializeField] private float _movementStep = 1f;
        [SerializeField] private int _framesCountBetweenAnimCycles = 3;

        [SerializeField] private NodeReference _hoveredNode;
        [SerializeField] private CharacterInstanceReference _selectedUnit;

        private System.Action _onTickAction;
        private IEnumerator _animRoutine;
        private System.Action _onNodeAction;
        #endregion

        //_properties
        #region Properties
        private System.Action OnTickAction => _onTickAction ??= OnTick;
        /// <summary>
        /// Built once and stepped by hand from OnTick rather than run as a Unity coroutine, so it
        /// keeps its position between registrations.
        /// </summary>
        private IEnumerator AnimRoutine => _animRoutine ??= Anim();

        /// <summary>
        /// The delegate is cached so the instance passed when listening is the same one passed when
        /// the listen is removed.
        /// </summary>
        private System.Action OnNodeAction => _onNodeAction ??= ResetCurrent;
        #endregion

        //_methods
        #region Methods
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
            _hoveredNode.Listen(this, OnNodeAction, toggle);
            if (!toggle)
            {
                // Only removal is done here; SetUp adds the tick, because it knows whether the
                // icon is shown.
                Tick.Register(OnTickAction, false);
            }
        }

        protected override void SetUp(CharacterInstance instance)
        {
            bool toggle = instance.IsCorpse() && instance.View.Visible;
            // Tick registration follows visibility changes only, so repeated SetUp calls with the
            // same state do not register OnTick twice.
            if (_group.Visible != toggle)
            {
                _group.SafeFade(toggle);
                Tick.Register(OnTickAction, toggle);
            }
        }

        private void OnTick()
        {
            AnimRoutine.MoveNext();
        }

        private IEnumerator Anim()
        {
            while (true)
            {
                // Example with range (0, 25), step 1 and 3 frames between cycles: 25 frames rising
                // to 25, 3 idle frames, 25 frames falling to 0, then the rise restarts with no
                // pause at the bottom.
                float move = _animMovementRange.x;
                while (move < _animMovementRange.y)
                {
                    // Clamping lands the last step exactly on the bound even when the step does
                    // not divide the range.
                    move = Mathf.Clamp(move + _movementStep, _animMovementRange.x, _animMovementRange.y);
                    _animatableRoot.anchoredPosition = _animatableRoot.anchoredPosition.SetY(move);
                    yield return null;
                }
                for (int cycle = 0; cycle < _framesCountBetweenAnimCycles; cycle++)
                {
                    yield return null;
                }
                while (move > _animMovementRange.x)
                {
                    move = Mathf.Clamp(move - _movementStep, _animMovementRange.x, _animMovementRange.y);
                    _animatableRoot.anchoredPosition = _animatableRoot.anchoredPosition.SetY(move);
                    yield return null;
                }
            }
        }
        #endregion
    }
    // ************************************
}
