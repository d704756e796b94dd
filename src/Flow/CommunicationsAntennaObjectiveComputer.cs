/*
 * Tracks an objective to switch on communications antennas, where the target count is read from
 * the objective's characteristic. TryEvaluate and TryFormatDetails both use GetObjectivesCount,
 * which loads the "on" antenna tile and counts the props on the tactic map that currently use it.
 * TryFormat shows only the target count, so it works before the flow has started. TryFillFeedbacks
 * loads the "off" antenna tile and attaches a localized feedback string to the node of each prop
 * still using it. Every public method returns false for any other objective type.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenuAttribute(fileName = "CommunicationsAntennaObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/CommunicationsAntennaObjectiveComputer")]
    internal class CommunicationsAntennaObjectiveComputer : MissionObjectiveComputer {
        /// <summary>
        /// Supplies the tactic map that the props are counted from, and the started flag that
        /// TryFormatDetails checks.
        /// </summary>
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private MissionObjectiveType _destroyProps;
        [SerializeField] private Characteristics.Characteristic _propsCount;
        [SerializeField] private AssetReferenceT<LevelBuilding.MsTile> _antennaOffRef;
        [SerializeField] private AssetReferenceT<LevelBuilding.MsTile> _antennaOnRef;

        [SerializeField] private LocalizedStringHandler _localizedDescription;
        [SerializeField] private LocalizedStringHandler _localizedDetails;
        [SerializeField] private LocalizeVariableDescription _remainingDescription;
        [SerializeField] private LocalizeVariableDescription _countDescription;
        [SerializeField] private LocalizedStringHandler _feedback;

        private IntVariable _activatedVar;
        private IntVariable _countVar;

        /// <summary>
        /// The variable is created on first use and then kept, so later format calls overwrite its
        /// Value instead of allocating a new variable. TryFormat and TryFormatDetails share it.
        /// </summary>
        private IntVariable ActivatedVar => _activatedVar ?? (_activatedVar = new());
        private IntVariable CountVar => _countVar ?? (_countVar = new());

        #region Evaluate
        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _destroyProps) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            // Activated is the number of antennas that are on right now, not a running total, so
            // it drops if an antenna goes back to its off tile.
            GetObjectivesCount(objective, out var objectiveCount, out int activated);
            // For example, with a target of 3, three props on the "on" tile give Completed and two
            // give OnGoing. A target of 0 or less completes at once.
            status = activated >= objectiveCount ? EObjectiveStatus.Completed : EObjectiveStatus.OnGoing;
            return true;
        }
        #endregion

        #region Format
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            formattedText = null;
            if (objective.ObjectiveType != _destroyProps) {
                return false;
            }

            // Only the configured target is shown here, so this needs no map state and no tile
            // loading.
            var count = objective.GetValue(_propsCount);
            CountVar.Value = count;
            _localizedDescription[_countDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details) {
            details = null;

            // The details read the live map, so they are withheld until the flow has started.
            if (!_flow.HasStarted || objective.ObjectiveType != _destroyProps) {
                return false;
            }

            GetObjectivesCount(objective, out var objectiveCount, out int activated);
            ActivatedVar.Value = activated;
            CountVar.Value = objectiveCount;

            _localizedDetails[_remainingDescription.SmartKey] = ActivatedVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();
            return true;
        }
        #endregion

        public override bool TryFillFeedbacks(MissionObjective objective, Dictionary<Pathfinding.Node, string> feedbacks) {
            var loadTile = Addressables.LoadAssetAsync<LevelBuilding.MsTile>(_antennaOffRef.RuntimeKey);
            // Blocks until the tile asset is loaded, because its Result is compared directly
            // against the props on the map.
            loadTile.WaitForCompletion();

            // The pooled list is returned when the using block ends, so offProps must not be kept
            // beyond it.
            using (_flow.TacticMap.PoolPropsWithTile(loadTile.Result, out var offProps)) {
                foreach (var p in offProps) {
                    // Assigning through the indexer overwrites any feedback that an earlier
                    // objective placed on the same node.
                    feedbacks[p.Origin] = _feedback.GetLocalizedString();
                }

                Addressables.Release(loadTile);
                // True only when at least one antenna is still off, meaning at least one feedback
                // entry was added.
                return offProps.Count > 0;
            }
        }

        private void GetObjectivesCount(MissionObjective objective, out int objectiveCount, out int activated) {
            var loadTile = Addressables.LoadAssetAsync<LevelBuilding.MsTile>(_antennaOnRef.RuntimeKey);
            loadTile.WaitForCompletion();

            objectiveCount = objective.GetValue(_propsCount);
            // Only the size of the pooled list is needed. The list goes back to the pool before
            // the tile handle is released.
            using (_flow.TacticMap.PoolPropsWithTile(loadTile.Result, out var onProps)) {
                activated = onProps.Count;
            }

            Addressables.Release(loadTile);
        }
    }
}
