/*
 * Holds the objective state of the current mission: the mission sheet, overridable main and
 * secondary objectives, their statuses, a reward for each and a turn counter. Reset fills it from
 * a mission, taking the first listed objective as main and a validated or random secondary. Later
 * calls change turns, overrides or statuses. Each of these changes ends with CallUpdateCallback,
 * which goes through the lockable-update helper, so listeners may run at once or later. Rewards
 * are added per category only for objectives whose status is Completed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools.References;
using Rentetor.Tools.GUI;
using Rentetor.Tools;
using System.Linq;

namespace Rentetor.ValleLia.TacticMap.Objectives
{
    public class ObjectivesContext : ILockableUpdateable
    {
        /// <summary>
        /// Listeners are added and removed through RegisterUpdateCallback and invoked only by the
        /// explicit ILockableUpdateable implementation.
        /// </summary>
        private Action? _onUpdatedCallback = null;

        internal MissionSheet? Mission { get; private set; }

        internal MissionReward? MainReward { get; private set; }
        internal MissionReward? SecondaryReward { get; private set; }

        internal int Turns { get; private set; }

        /// <summary>
        /// Read through implicit conversion of these wrappers; Reset assigns them directly, while
        /// SetOverride passes an override to the wrapper.
        /// </summary>
        private SOverrideValue<MissionObjective?> _mainObjective;
        private SOverrideValue<MissionObjective?> _secondaryObjective;
        public MissionObjective? MainObjective => _mainObjective;
        public MissionObjective? SecondaryObjective => _secondaryObjective;

        public EObjectiveStatus MainStatus { get; private set; }
        public EObjectiveStatus SecondaryStatus { get; private set; }

        /// <summary>
        /// Statuses go back to OnGoing and turns restart at 1 for any mission, null included.
        /// Passed rewards are used when non-null; otherwise the mission's default reward of the
        /// matching category is taken.
        /// </summary>
        internal void Reset(MissionSheet? mission, MissionReward? mainReward, MissionObjective secondaryObjective, MissionReward? secondaryReward)
        {
            Mission = mission;

            MainStatus = EObjectiveStatus.OnGoing;
            SecondaryStatus = EObjectiveStatus.OnGoing;

            Turns = 1;
            if (mission.IsNull())
            {
                _mainObjective = null;
                _secondaryObjective = null;

                MainReward = null;
                SecondaryReward = null;
            }
            else
            {
                // The first objective in the mission's list becomes the main objective.
                _mainObjective = mission.Objectives.SafeGet(0);


                MainReward = mainReward.Safe() ?? mission.GetDefaultReward(EMissionRewardCategory.Default);
                _secondaryObjective = GetSecondaryObjective(mission, secondaryObjective);
                SecondaryReward = secondaryReward.Safe() ?? mission.GetDefaultReward(EMissionRewardCategory.Secondary);
            }

            CallUpdateCallback();
        }

        internal void IncrementTurns()
        {
            Turns++;
            CallUpdateCallback();
        }

        internal bool HasObjectiveOfType(MissionObjectiveType objectiveType) => TryGetObjectiveOfType(objectiveType, out var _);

        /// <summary>
        /// Main is checked before secondary, so when both share a type the main objective is
        /// returned.
        /// </summary>
        internal bool TryGetObjectiveOfType(MissionObjectiveType objectiveType, out MissionObjective? objective)
        {
            if (MainObjective.IsNotNull() && MainObjective.ObjectiveType == objectiveType)
            {
                objective = MainObjective;
                return true;
            }

            if (SecondaryObjective.IsNotNull() && SecondaryObjective.ObjectiveType == objectiveType)
            {
                objective = SecondaryObjective;
                return true;
            }

            objective = null;
            return false;
        }

        /// <summary>
        /// Stops at the first type found; an empty list returns false.
        /// </summary>
        internal bool HasAnyObjectiveOfType(List<MissionObjectiveType> objectiveTypes)
        {
            foreach (var type in objectiveTypes)
            {
                if (HasObjectiveOfType(type)) return true;
            }
            return false;
        }

        /// <summary>
        /// Categories other than Default and Secondary are ignored and trigger no update.
        /// </summary>
        internal void SetOverride(EMissionRewardCategory category, SOverride<MissionObjective> overrideObjectif)
        {
            switch (category)
            {
                case EMissionRewardCategory.Default:
                    _mainObjective.SetOverride(overrideObjectif);
                    CallUpdateCallback();
                    break;
                case EMissionRewardCategory.Secondary:
                    _secondaryObjective.SetOverride(overrideObjectif);
                    CallUpdateCallback();
                    break;
            }
        }

        public void SetStatuses(EObjectiveStatus main, EObjectiveStatus secondary)
        {
            MainStatus = main;
            SecondaryStatus = secondary;
            CallUpdateCallback();
        }

        /// <summary>
        /// For example, with main Completed and secondary Failed, only MainReward is added.
        /// </summary>
        public void FillRewards(List<MissionReward> rewards)
        {
            if (MainStatus == EObjectiveStatus.Completed)
            {
                FillRewards(EMissionRewardCategory.Default, rewards);
            }

            if (SecondaryStatus == EObjectiveStatus.Completed)
            {
                FillRewards(EMissionRewardCategory.Secondary, rewards);
            }
        }

        /// <summary>
        /// The flag selects one category; the other is skipped even when completed.
        /// </summary>
        public void FillRewards(List<MissionReward> rewards, bool mainObjective)
        {
            if (mainObjective && MainStatus == EObjectiveStatus.Completed)
            {
                FillRewards(EMissionRewardCategory.Default, rewards);
            }

            if (!mainObjective && SecondaryStatus == EObjectiveStatus.Completed)
            {
                FillRewards(EMissionRewardCategory.Secondary, rewards);
            }
        }

        /// <summary>
        /// Categories other than Default and Secondary add nothing.
        /// </summary>
        public void FillRewards(EMissionRewardCategory category, List<MissionReward> rewards)
        {
            switch (category)
            {
                case EMissionRewardCategory.Default:
                    rewards.AddNotNullNoDuplicate(MainReward);
                    break;
                case EMissionRewardCategory.Secondary:
                    rewards.AddNotNullNoDuplicate(SecondaryReward);
                    break;
            }
        }

        /// <summary>
        /// Compares references against the current objectives. When main and secondary are the same
        /// object, the main status wins, and an objective matching neither reports OnGoing.
        /// </summary>
        public EObjectiveStatus GetStatus(MissionObjective objective)
        {
            if (objective == MainObjective) return MainStatus;
            if (objective == SecondaryObjective) return SecondaryStatus;

            return EObjectiveStatus.OnGoing;
        }

        /// <summary>
        /// The public call goes through the lockable helper, while the explicit interface method
        /// below is what invokes the listeners.
        /// </summary>
        public void CallUpdateCallback() => this.TryCallUpdateCallbackOrDelay();
        public void RegisterUpdateCallback(Action callback, bool toggle)
        {
            if (toggle)
            {
                _onUpdatedCallback += callback;
            }
            else
            {
                _onUpdatedCallback -= callback;
            }
        }

        void ILockableUpdateable.CallUpdateCallback() => _onUpdatedCallback?.Invoke();

        /// <summary>
        /// Returns null when the mission lists no secondary objectives. A requested secondary is
        /// kept only if the mission lists it; otherwise one is picked at random, so repeated resets
        /// can differ.
        /// </summary>
        private MissionObjective? GetSecondaryObjective(MissionSheet mission, MissionObjective? requestedSecondary)
        {
            if (mission.SecondaryObjectives.IsNullOrEmpty()) return null;

            if (requestedSecondary.IsNull() || !mission.SecondaryObjectives.Contains(requestedSecondary))
            {
                requestedSecondary = mission.SecondaryObjectives.Random();
            }

            return requestedSecondary;
        }
    }
}
