/*
 * Sets four boolean targets from the secondary objective of the objectives context: whether one
 * exists and whether it is failed, ongoing or completed. At most one status flag is true at a
 * time.
 */
namespace Rentetor.ValleLia.TacticMap.Objectives
{
    using Rentetor.ValleLia.TacticMap.Flow;
    using Rentetor.Tools.ValueTarget;
    using UnityEngine;

    internal class SecondaryObjectiveStateUiElement : ObjectivesContextUiElement
    {
        #region Editor

        [SerializeField] private BoolTarget _hasObjective;
        [SerializeField] private BoolTarget _isCompleted;
        [SerializeField] private BoolTarget _isOnGoing;
        [SerializeField] private BoolTarget _isFailed;
        #endregion

        protected override void SetUp(ObjectivesContext instance)
        {
            bool hasObjective = instance != null && instance.SecondaryObjective != null;
            this._hasObjective.SafeSetValue(hasObjective);

            // With no context or no secondary objective, all status flags are cleared so no stale
            // state remains.
            if (!hasObjective)
            {
                this._isFailed.SafeSetValue(false);
                this._isOnGoing.SafeSetValue(false);
                this._isCompleted.SafeSetValue(false);
                return;
            }

            // A status other than these three leaves all three flags false.
            EObjectiveStatus status = instance.SecondaryStatus;
            this._isFailed.SafeSetValue(status == EObjectiveStatus.Failed);
            this._isOnGoing.SafeSetValue(status == EObjectiveStatus.OnGoing);
            this._isCompleted.SafeSetValue(status == EObjectiveStatus.Completed);
        }
    }
}
