/*
 * Makes a prop's nodes into quicksand by applying a pathfinding weight modifier to each node of
 * the prop, and removes that weight when the effect expires or the prop is deactivated. Init
 * applies the weight, and NewPartyTurn counts party turns and ends the effect once the duration is
 * reached. QuicksandData takes a snapshot of the two counters so that Restore can put them back.
 */
using System.Collections;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props {
    [System.Serializable]
    public struct QuicksandData {
        public int durationInTurns;
        public int turnsCount;

        public QuicksandData(Quicksand quicksand) {
            durationInTurns = quicksand.DurationInTurns;
            turnsCount = quicksand.TurnsCount;
        }
    }
    
    public class Quicksand : PropModule, ITerrainAlteration {
        private WeightModifier _weightModifier;

        public int DurationInTurns { get; private set; }
        public int TurnsCount { get; private set; }
        
        public Quicksand(WeightModifier weightModifier, int duration) {
            _weightModifier = weightModifier;
            DurationInTurns = duration;
            TurnsCount = 0;
        }

        public void ResetTurns() {
            TurnsCount = 0;
        }

        /// <summary>
        /// Counts one party turn and returns true only on the turn the effect ends; a duration of
        /// zero or less never ends. With duration 2, the first call gives 1/2 and returns false,
        /// and the second gives 2/2, clears the weight, deactivates the prop and returns true.
        /// </summary>
        public bool NewPartyTurn(TacticMapGraph graph, out IEnumerator routine) {
            TurnsCount++;
            routine = null;
            if (DurationInTurns > 0 && TurnsCount >= DurationInTurns) {
                SetWeight(false);
                DeactivateProp();
                return true;
            }
            return false;
        }

        public void Init() {
            SetWeight(true);
        }

        /// <summary>
        /// Restores only the counters; the node weight is applied separately through Init.
        /// </summary>
        public void Restore(QuicksandData data) {
            DurationInTurns = data.durationInTurns;
            TurnsCount = data.turnsCount;
        }

        public override string ToString() {
            return DurationInTurns <= 0 ? "Quicksand" : $"Quicksand Turns {TurnsCount}/{DurationInTurns}";
        }

        protected override void OnDeactivate() {
            SetWeight(false);
        }

        private void SetWeight(bool toggle) {
            foreach (Node node in _prop.Nodes) {
                node.ModifyWeight(_weightModifier, toggle);
            }
        }
    }
}
