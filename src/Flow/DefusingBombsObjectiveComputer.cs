/*
 * Evaluates two bomb-defusing objective types with the same rule, and provides no text for them.
 * The bomb count characteristic chooses the branch. A count of 0 or less requires that no prop on
 * the map still uses the active bomb tile. A positive count looks up the tile that the active bomb
 * tile maps to through _fallbackParameter, and completes once at least that many props use it.
 * Each loaded tile handle is released after its count is taken.
 */
using Rentetor.ValleLia.LevelBuilding;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "DefusingBombsObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/DefusingBombsObjectiveComputer")]
    internal class DefusingBombsObjectiveComputer : MissionObjectiveComputer {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private Missions.MissionObjectiveType _defusingAllBombs;
        [SerializeField] private Missions.MissionObjectiveType _defusingXBombs;
        [SerializeField] private AssetReferenceT<MsTile> _activeBombTileRef;
        [SerializeField] private ModuleParameter _fallbackParameter;
        [SerializeField] private Characteristics.Characteristic _bombsCount;
        
        #region Format
        /// <summary>
        /// This always returns false, so neither objective type gets any formatted text from this
        /// computer.
        /// </summary>
        public override bool TryFormat(Missions.MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            formattedText = null;
            return false;
        }
        #endregion

        protected override bool TryEvaluate(Missions.MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _defusingAllBombs && objective.ObjectiveType != _defusingXBombs) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }
            
            // Which branch runs depends on this value, not on which of the two objective types
            // matched.
            int bombsCount = objective.GetValue(_bombsCount);
            
            var loadTile = Addressables.LoadAssetAsync<MsTile>(_activeBombTileRef.RuntimeKey);
            loadTile.WaitForCompletion();
            
            var tile = loadTile.Result;
            // For example, with a count of 0, two props on the active bomb tile give OnGoing and
            // none give Completed.
            if (bombsCount <= 0) {
                if (CountPropTile(tile) <= 0) {
                    status = EObjectiveStatus.Completed;
                } else {
                    status = EObjectiveStatus.OnGoing;
                }
                
                Addressables.Release(loadTile);
                return true;
            }

            // The fallback reference is read from the loaded tile before its handle is released,
            // because it comes from that asset.
            var fallbackRef = tile.GetTileRef(_fallbackParameter);
            Addressables.Release(loadTile);
            
            var loadFallback = Addressables.LoadAssetAsync<MsTile>(fallbackRef.RuntimeKey);
            loadFallback.WaitForCompletion();
            
            var fallback = loadFallback.Result;
            // For example, with a count of 3, three props on the fallback tile give Completed and
            // two give OnGoing.
            if (CountPropTile(fallback) >= bombsCount) {
                status = EObjectiveStatus.Completed;
            } else {
                status = EObjectiveStatus.OnGoing;
            }
            
            Addressables.Release(loadFallback);
            return true;
        }

        /// <summary>
        /// Scans every prop on the tactic map and counts those whose tile equals the given one. A
        /// null tile counts the props whose tile is null.
        /// </summary>
        private int CountPropTile(MsTile tile) {
            int count = 0;
            foreach (var p in _flow.TacticMap.Props) {
                if (p.Tile == tile) {
                    count++;
                }
            }
            return count;
        }
    }
}
