/*
 * Forces open the exits of revealed rooms whose timers have run out. PostProcess(out) checks the
 * four directions of each revealed room for an exit timer that should trigger. It collects
 * room-and-direction pairs in a pooled list while a reveal-blocking scope is held. If nothing
 * qualifies, both are released at once; otherwise the coroutine reveals each entry in turn and
 * then releases them. PostProcess(bool) runs the same check with a chosen timing flag.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow {
    
    [CreateAssetMenu(fileName = "ExitZoneTimerPostProcessor",
        menuName = "ValleLia/TacticMap/FlowPostProcess/ExitZoneTimerPostProcessor")]
    public class ExitZoneTimerPostProcessor : FlowPostProcessor {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private bool _calledBeforeTurnsIncrementation = true;
        [SerializeField] private bool _resetCamera;

        public IEnumerator PostProcess(bool beforeTurnEnd) {
            var prev = _calledBeforeTurnsIncrementation;
            // This overrides the timing flag for one run. The old value is restored only after the
            // inner routine finishes, so the flag stays changed while that routine is suspended.
            _calledBeforeTurnsIncrementation = beforeTurnEnd;
            if (PostProcess(out var post)) {
                yield return post;    
            }
            _calledBeforeTurnsIncrementation = prev;
        }

        protected override bool PostProcess(out IEnumerator postProcess) {
            // Without a flow manager or its graph there is nothing to scan, and nothing has been
            // pooled yet.
            if (_flow.IsNull() || _flow.TilemapGraph.IsNull()) {
                postProcess = null;
                return false;
            }
            
            var entries = PoolableList<(TacticMapRoom, EDirection)>.Pool();
            var rooms = _flow.TilemapGraph.RevealedRooms;
            // The scope is taken before scanning and is disposed on every path. On success it
            // passes to SpawnRooms, which disposes it after all reveals.
            var blockFlow = BlockRevealPostProcessScope.Pool(_flow);
            foreach (var room in rooms) {
                TryAddRoomInDirection(room, EDirection.Down, entries.List);
                TryAddRoomInDirection(room, EDirection.Up, entries.List);
                TryAddRoomInDirection(room, EDirection.Left, entries.List);
                TryAddRoomInDirection(room, EDirection.Right, entries.List);
            }

            if (entries.List.IsNullOrEmpty()) {
                entries.Free();
                postProcess = null;
                blockFlow.Dispose();
                return false;
            }

            postProcess = SpawnRooms(entries, blockFlow);
            return true;
        }

        private void TryAddRoomInDirection(TacticMapRoom room, EDirection direction, List<(TacticMapRoom, EDirection)> entries) {
            if (_flow.HasExitTimer(room, direction, out var turnsLeft)
                && ShouldActivate(turnsLeft)) {
                entries.Add((room, direction));
            }
        }

        /// <summary>
        /// Before turn incrementation, a timer reading 1 already counts as expired; after it, only
        /// 0 or below does. So turnsLeft 1 triggers with the flag true but not with it false.
        /// </summary>
        private bool ShouldActivate(int turnsLeft) {
            if (_calledBeforeTurnsIncrementation) {
                return turnsLeft <= 1;
            }

            return turnsLeft <= 0;
        }
        
        private IEnumerator SpawnRooms(PoolableList<(TacticMapRoom, EDirection)> entries, BlockRevealPostProcessScope blockFlow) {
            foreach (var entry in entries.List) {
                yield return ProcessRoom(entry.Item1, entry.Item2);
            }

            // The list and the scope are released only after the last reveal finishes.
            entries.Free();
            blockFlow.Dispose();
        }

        private IEnumerator ProcessRoom(TacticMapRoom room, EDirection direction) {
            return _flow.ForceReveal(room, direction, false, _resetCamera);
        }
    }
}
