/*
 * Evaluates an objective to bring explorer crystals out: every ExplorerCristal module on the
 * tactic map is checked through its owner's life and node. The objective is Completed when the
 * owners in the exit zone number at least as many as the crystals. It is Failed when any owner is
 * dead and the tilemap graph has no next room, and OnGoing otherwise. TryFormat always returns
 * false, so this computer supplies no text.
 */
using Rentetor.ValleLia.Missions;
using Rentetor.ValleLia.TacticMap.Objectives;
using Rentetor.ValleLia.TacticMap.Props;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "ExplorerCristalObjectiveComputer", menuName = "ValleLia/TacticMap/Objectives/ExplorerCristalObjectiveComputer")]
    internal class ExplorerCristalObjectiveComputer : MissionObjectiveComputer {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private MissionObjectiveType _explorerCristal;

        #region Objective Check
        protected override bool TryEvaluate(MissionObjective objective, out EObjectiveStatus status) {
            if (objective.ObjectiveType != _explorerCristal) {
                status = EObjectiveStatus.OnGoing;
                return false;
            }
            
            // The using declaration returns the pooled module list when the method exits.
            using var cristals = _flow.TacticMap.PoolPropModules<ExplorerCristal>();
            var exitZone = _flow.TacticMap.ExitZone;

            int exitZoneCount = 0;
            int deadCount = 0;
            // The total includes crystals without an owner. Such crystals never count toward the
            // exit zone, so completion needs every crystal to have an owner.
            int maxCristals = cristals.List.Count;

            // Unlike the escort rule, having no crystals keeps the objective OnGoing rather than
            // completing it.
            if (maxCristals == 0) {
                status = EObjectiveStatus.OnGoing;
                return true;
            }
            
            foreach (var cristal in cristals.List) {
                var instance = cristal.Owner;
                if (instance == null) {
                    continue;
                }

                if (!instance.Alive) {
                    ++deadCount;
                    continue;
                }

                if (!exitZone.Contains(instance.CurrentNode)) {
                    continue;
                }

                ++exitZoneCount;
            }

            if (exitZoneCount >= maxCristals) {
                status = EObjectiveStatus.Completed;
            } else if (maxCristals - deadCount < maxCristals && !_flow.TilemapGraph.HasNextRoom) {
                status = EObjectiveStatus.Failed;
            } else {
                status = EObjectiveStatus.OnGoing;
            }
            
            return true;
        }
        #endregion

        #region Formatting
        public override bool TryFormat(MissionObjective objective, ObjectivesFormattingContext context, out string formattedText) {
            formattedText = null;
            return false;
        }
        #endregion
    }
}
