/*
 * Tells the objective evaluator when the pointer starts or stops hovering this element's
 * rectangle, passing the main or secondary objective of the current context. It listens to a
 * shared reference holding the hovered rect from Awake to OnDestroy and ignores context setups.
 * Only changes of the hovered state reach the evaluator, so repeated notifications while the state
 * holds send nothing.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.References;
using System;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    internal class ObjectiveHoverElement : ObjectivesContextUiElement
    {
        [SerializeField] private RectTransformReference _hoveredRect = null;
        [SerializeField] private RectTransform _rect = null;
        [SerializeField] private bool _isMain = true;
        [SerializeField] private MissionObjectiveEvaluator _objectiveEvaluator = null;

        private Action? _onHoverChanged = null;
        /// <summary>
        /// Caches the delegate so the same instance is handed to Listen in both Awake and
        /// OnDestroy.
        /// </summary>
        private Action OnHoverChangedAction => _onHoverChanged ??= OnHoverChanged;

        private bool _previousHoveredState = false;

        private void Awake() => Register(true);
        private void OnDestroy() => Register(false);

        private void Register(bool toggle)
        {
            _hoveredRect.Listen(this, OnHoverChangedAction, toggle);
        }

        protected override void SetUp(ObjectivesContext instance) { }

        private void OnHoverChanged()
        {
            MissionObjective? objective = null;
            bool state = false;
            // The element counts as hovered only when the shared reference points at its own rect,
            // that rect exists and a context is set; otherwise the objective passed stays null.
            if (_hoveredRect.Object == _rect && _rect.IsNotNull() && Current != null)
            {
                state = true;
                objective = _isMain ? Current.MainObjective : Current.SecondaryObjective;
            }

            // For example, on entering, previous is false and state is true, so the evaluator gets
            // (true, objective). Moving to another rect then gives (false, null).
            if (state != _previousHoveredState)
            {
                _previousHoveredState = state;
                _objectiveEvaluator.TryHoverFeedback(state, objective);
            }
        }
    }
}
