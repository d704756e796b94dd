/*
 * Shows one pooled view for each mission reward in the configured category. SetUp collects the
 * rewards into a borrowed list and passes it to SetRewardList, which adjusts the view list through
 * the pooler and assigns each reward to the view at the same index. A missing context or mission
 * clears the display.
 */
namespace Rentetor.ValleLia.TacticMap.Objectives
{
    using System.Collections.Generic;
    using Rentetor.ValleLia.Missions;
    using Rentetor.ValleLia.Missions.UI;
    using Rentetor.Tools;
    using UnityEngine;

    public class ObjectiveRewardsUiElement : ObjectivesContextUiElement
    {
        #region Editor

        [SerializeField] private MissionRewardPooler _pooler;
        [SerializeField] private EMissionRewardCategory _category;
        #endregion

        #region Properties

        private List<MissionRewardUiView> _views;
        private List<MissionRewardUiView> Views => _views ??= new List<MissionRewardUiView>();

        #endregion

        protected override void SetUp(ObjectivesContext instance)
        {
            // Passing null gives a count of 0, so the pooler adjusts the views to zero.
            if (instance == null || instance.Mission == null)
            {
                this.SetRewardList(null);
                return;
            }

            // The list comes from a pool and goes back at the end of the using block;
            // SetRewardList only reads it and keeps no reference.
            using (PoolableList<MissionReward>.Pool(out List<MissionReward> rewards))
            {
                instance.FillRewards(this._category, rewards);
                this.SetRewardList(rewards);
            }
        }

        protected void SetRewardList(List<MissionReward> rewards)
        {
            int count = rewards.SafeCount();

            List<MissionRewardUiView> views = this.Views;
            // The loop below indexes views up to count, so this adjustment must come first.
            this._pooler.FreeOrGetCount(views, count);

            for (int index = 0; index < count; index++)
            {
                MissionReward reward = rewards.SafeGet(index);
                views.SafeGet(index).SetInstance(reward);
            }
        }

        #region Nested types

        /// <summary>
        /// A concrete non-generic subclass so Unity can serialize the pooler field.
        /// </summary>
        [System.Serializable]
        private class MissionRewardPooler : BehaviourPooler<MissionRewardUiView>
        {
            #region Constructors

            public MissionRewardPooler(int initialCount) : base(initialCount) { }
            #endregion
        }

        #endregion
    }
}
