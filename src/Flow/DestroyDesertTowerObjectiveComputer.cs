/*
 * Tracks a tower destruction objective: it is Completed as soon as any prop on the tactic map uses
 * the destroyed-tower tile, which is loaded for the check and then released. TryFormat returns a
 * fixed localized description with no variables. TryGetObjectiveEntity points the objective at the
 * first Tower module on the map, using its Instance when there is one and otherwise its
 * Destructible module.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Characters;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap.Flow {

    [CreateAssetMenuAttribute(fileName = "DestroyDesertTowerObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/DestroyDesertTowerObjectiveComputer")]
    public class DestroyDesertTowerObjectiveComputer : MissionObjectiveComputer {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private MissionObjectiveType _destroyTower;
        /// <summary>
        /// A single prop using this tile is enough to complete the objective.
        /// </summary>
        [SerializeField] private AssetReferenceT<LevelBuilding.MsTile> _destroyedTileRef;

        [SerializeField] private LocalizedStringHandler _localizedDescription;
        
        #region Format
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            if (objective.ObjectiveType != _destroyTower) {
                formattedText = null;
                return false;
            }
            
            formattedText = _localizedDescription.GetLocalizedString();
            return true;
        }
        #endregion

        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _destroyTower) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }

            var loadTile = Addressables.LoadAssetAsync<LevelBuilding.MsTile>(_destroyedTileRef.RuntimeKey);
            loadTile.WaitForCompletion();

            using (_flow.TacticMap.PoolPropsWithTile(loadTile.Result, out var tileProps)) {
                // Any count from 1 upward gives Completed, so it makes no difference how many
                // props use the tile.
                if (tileProps.Count > 0) {
                    status = EObjectiveStatus.Completed;
                } else {
                    status = EObjectiveStatus.OnGoing;
                }
            }

            // The handle is released only after the pooled list has been returned.
            Addressables.Release(loadTile);
            return true;
        }

        public override bool TryGetObjectiveEntity(MissionObjective objective, out SEntity entity) {
            // The entity stays default on every path that returns false.
            entity = default;
            if (objective.ObjectiveType != _destroyTower) {
                return false;
            }
            
            // The using declaration returns the pooled module list when the method exits.
            using var towers = _flow.TacticMap.PoolPropModules<Tower>(out var props);
            if (props.IsNullOrEmpty()) {
                return false;
            }

            // Only the first tower is used, even if the map holds several.
            var tower = props[0];
            if (tower.Instance.IsNotNull()) {
                entity = new SEntity(tower.Instance);
                return true;
            }

            // This is reached only when the tower has no Instance. If it has no Destructible
            // module either, the method returns false.
            if (tower.TryGetModule(out Destructible destructible)) {
                entity = new SEntity(destructible);
                return true;
            }

            return false;
        }
    }
}
