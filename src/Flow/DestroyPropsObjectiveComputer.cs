/*
 * Tracks an objective to destroy a target number of props whose tile is any of several valid
 * target tiles. GetObjectivesCount adds up the destroyed count that _trackedData reports for each
 * valid tile, so progress is a tally of destructions rather than the props still on the map.
 * TryEvaluate and TryFormatDetails both use that sum, while TryFormat shows only the target from
 * the objective's characteristic. TryFillFeedbacks marks the node of every prop that currently
 * uses a valid tile. Each tile is loaded synchronously and released once it has been used.
 */
using System.Collections.Generic;
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenuAttribute(fileName = "DestroyPropsObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/DestroyPropsObjectiveComputer")]
    internal class DestroyPropsObjectiveComputer : MissionObjectiveComputer {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private MissionObjectiveType _destroyProps;
        [SerializeField] private Characteristics.Characteristic _propsCount;
        /// <summary>
        /// Counting and feedback both go through this list in order. An empty list gives a
        /// destroyed count of 0 and no feedback.
        /// </summary>
        [SerializeField] private List<AssetReferenceT<LevelBuilding.MsTile>> _validTargetsRef;
        /// <summary>
        /// Supplies the destroyed count for each tile, which GetObjectivesCount adds up.
        /// </summary>
        [SerializeField] private UnitsTrackedData _trackedData;

        [SerializeField] private LocalizedStringHandler _localizedDescription;
        [SerializeField] private LocalizedStringHandler _localizedDetails;
        [SerializeField] private LocalizeVariableDescription _remainingDescription;
        [SerializeField] private LocalizeVariableDescription _countDescription;
        [SerializeField] private LocalizedStringHandler _feedback;

        private IntVariable _destroyedVar;
        private IntVariable _countVar;

        /// <summary>
        /// Created once and reused, so each details call only updates its Value.
        /// </summary>
        private IntVariable DestroyedVar => _destroyedVar ?? (_destroyedVar = new());
        private IntVariable CountVar => _countVar ?? (_countVar = new());
        
        #region Evaluate
        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _destroyProps) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }
            
            GetObjectivesCount(objective, out var objectiveCount, out int destroyed);
            // For example, with a target of 4, three destroyed on one tile and one on another give
            // 4, which is Completed. A target of 0 completes at once.
            status = destroyed >= objectiveCount ? EObjectiveStatus.Completed : EObjectiveStatus.OnGoing;
            return true;
        }
        #endregion

        #region Format
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            if (objective.ObjectiveType != _destroyProps) {
                formattedText = null;
                return false;
            }

            var count = objective.GetValue(_propsCount);
            CountVar.Value = count;
            _localizedDescription[_countDescription.SmartKey] = CountVar;
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }

        public override bool TryFormatDetails(MissionObjective objective, ObjectivesFormattingContext context, out string details) {
            details = null;
            
            // The details depend on the tracked destruction counts, so they are withheld until the
            // flow has started.
            if (!_flow.HasStarted || objective.ObjectiveType != _destroyProps) {
                return false;
            }
            
            GetObjectivesCount(objective, out var objectiveCount, out int destroyed);
            DestroyedVar.Value = destroyed;
            CountVar.Value = objectiveCount;
            
            _localizedDetails[_remainingDescription.SmartKey] = DestroyedVar;
            _localizedDetails[_countDescription.SmartKey] = CountVar;
            details = _localizedDetails.GetLocalizedString();
            return true;
        }
        #endregion

        public override bool TryFillFeedbacks(MissionObjective objective, Dictionary<Pathfinding.Node, string> feedbacks) {
            // This stays false unless at least one valid tile has a prop on the map.
            bool filled = false;
            foreach (var tileRef in _validTargetsRef) {
                var loadTile = Addressables.LoadAssetAsync<LevelBuilding.MsTile>(tileRef.RuntimeKey);
                loadTile.WaitForCompletion();

                using (_flow.TacticMap.PoolPropsWithTile(loadTile.Result, out var tileProps)) {
                    foreach (var p in tileProps) {
                        // A node already holding feedback from another objective is overwritten.
                        feedbacks[p.Origin] = _feedback.GetLocalizedString();
                    }

                    // The OR keeps the flag true once any tile has produced a prop, even if later
                    // tiles produce none.
                    filled |= tileProps.Count > 0;
                }

                // Each handle is released before the next tile is loaded, so only one is held at a
                // time.
                Addressables.Release(loadTile);
            }

            return filled;
        }

        private void GetObjectivesCount(MissionObjective objective, out int objectiveCount, out int destroyed) {
            objectiveCount = objective.GetValue(_propsCount);
            destroyed = 0;
            foreach (var tileRef in _validTargetsRef) {
                var loadTile = Addressables.LoadAssetAsync<LevelBuilding.MsTile>(tileRef.RuntimeKey);
                loadTile.WaitForCompletion();
                // A tile that appears twice in the list has its destroyed count added twice.
                destroyed += _trackedData.CountDestroyed(loadTile.Result);
                Addressables.Release(loadTile);
            }
        }
    }
}
