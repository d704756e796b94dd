/*
 * Handles rooms that have a fixed lifetime. PostProcess(out) asks the flow manager to fill a
 * pooled dictionary mapping each room to its remaining turns. If nothing is filled, it frees the
 * dictionary at once; otherwise a coroutine takes it and frees it at the end. Rooms whose adjusted
 * count has run out are focused, dropped and removed. The others tilt and show a localized
 * turns-left message.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using Rentetor.Tools.Localization;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace Rentetor.ValleLia.TacticMap.Flow {
    [CreateAssetMenu(fileName = "DropLimitedDurationRoomsFlowPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/DropLimitedDurationRoomsFlowPostProcessor")]
    class DropLimitedDurationRoomsFlowPostProcessor : FlowPostProcessor {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private LocalizedStringHandler _feedback;
        [SerializeField] private LocalizeVariableDescription _turnsLeftDescription;

        /// <summary>
        /// During the enemy turn, one turn is taken off. A stored 2 reads as 1, and a stored 1
        /// reads as 0, so that room drops.
        /// </summary>
        public int GetTurnsLeft(int value) {
            if (_flow.IsEnemyTurn) {
                return value - 1;
            }
            return value;
        }
        
        private IntVariable _turnsLeftVar;
        private IntVariable TurnsLeftVar => _turnsLeftVar ??= new IntVariable();
        
        protected override bool PostProcess(out IEnumerator postProcess) {
            var pooledRooms = PoolableDictionary<TacticMapRoom, int>.Pool(out var roomsToDrop);
            if (!_flow.FillRoomsWithFixedDuration(roomsToDrop)) {
                pooledRooms.Free();
                postProcess = null;
                return false;
            }
            
            postProcess = SpawnRooms(pooledRooms);
            return true;
        }

        private IEnumerator SpawnRooms(PoolableDictionary<TacticMapRoom, int> roomsToDrop) {
            foreach (var room in roomsToDrop.Dictionary) {
                var turnsLeft = GetTurnsLeft(room.Value);
                if (turnsLeft <= 0) {
                    yield return _flow.FocusDropAndRemoveRoom(room.Key);
                }
                else {
                    TurnsLeftVar.Value = turnsLeft;
                    // One IntVariable instance is reused and set into the localized string's
                    // arguments before each feedback is built.
                    _feedback[_turnsLeftDescription.SmartKey] = TurnsLeftVar;
            
                    var feedback = CharacterFeedback.Feedback(_feedback, room.Key);
            
                    // The tilt is awaited first, then the feedback created above is yielded.
                    yield return _flow.Tilt(room.Key);
                    yield return feedback;
                }
            }
        
            roomsToDrop.Free();
        }
    }
}
