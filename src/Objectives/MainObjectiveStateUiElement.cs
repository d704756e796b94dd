/*
 * Mirrors the main objective status of the current objectives context into four boolean targets,
 * so UI bindings can react to each state separately. With no context, every flag is cleared. With
 * a context, the presence flag is raised and at most one status flag is true.
 */
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.ValueTarget;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    internal class MainObjectiveStateUiElement : ObjectivesContextUiElement
    {
        [SerializeField] private BoolTarget _hasObjective = null;
        [SerializeField] private BoolTarget _isCompleted = null;
        [SerializeField] private BoolTarget _isOnGoing = null;
        [SerializeField] private BoolTarget _isFailed = null;

        protected override void SetUp(ObjectivesContext instance)
        {
            // The presence flag comes from whether a context exists, not from whether the context
            // holds a main objective.
            _hasObjective.SafeSetValue(instance != null);

            if (instance == null)
            {
                _isFailed.SafeSetValue(false);
                _isOnGoing.SafeSetValue(false);
                _isCompleted.SafeSetValue(false);
            }
            else
            {
                // A status other than Failed, OnGoing or Completed leaves all three status flags
                // false.
                var state = instance.MainStatus;

                _isFailed.SafeSetValue(state == EObjectiveStatus.Failed);
                _isOnGoing.SafeSetValue(state == EObjectiveStatus.OnGoing);
                _isCompleted.SafeSetValue(state == EObjectiveStatus.Completed);
            }
        }
    }
}
