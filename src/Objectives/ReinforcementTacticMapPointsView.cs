/*
 * Shows the tactic map's current reinforcement points and their difference from the points in the
 * reinforcement context. It refreshes both on the base element's setup and whenever the tactic map
 * context reports an update.
 */
namespace Rentetor.ValleLia.TacticMap.Objectives
{
    using System;
    using Rentetor.ValleLia.Reinforcement;
    using Rentetor.Tools;
    using Rentetor.Tools.ValueTarget;
    using UnityEngine;

    internal class ReinforcementTacticMapPointsView : ReinforcementUiElement
    {
        #region Editor

        [SerializeField] private ReinforcementTacticMapContext _tacticMapContext;
        [SerializeField] private IntTarget _actual;
        [SerializeField] private IntTarget _delta;
        #endregion

        #region Properties

        /// <summary>
        /// Cached so that registering and unregistering reuse one delegate instead of allocating a
        /// new one each time.
        /// </summary>
        private Action OnTacticContextCallback => this._onTacticContextCallback ??= this.OnTacticContext;
        #endregion

        #region Fields

        private Action _onTacticContextCallback;
        #endregion

        protected override void AdditionnalRegister(bool register)
        {
            base.AdditionnalRegister(register);
            this._tacticMapContext.RegisterUpdateCallback(this.OnTacticContextCallback, register);
        }

        protected override void SetUp(ReinforcementContext instance)
        {
            // A null context counts as 0 points. With 7 tactic points and 4 context points the
            // delta shown is 3.
            int points = instance?.Points ?? 0;
            int tacticPoints = this._tacticMapContext.GetActualPoints();

            int delta = tacticPoints - points;

            this._actual.SafeSetValue(tacticPoints);
            this._delta.SafeSetValue(delta);
        }

        /// <summary>
        /// Tactic map updates reapply the element's current reinforcement context.
        /// </summary>
        private void OnTacticContext()
        {
            this.SetUp(this.Current);
        }
    }
}
