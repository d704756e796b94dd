/*
 * Reports whether the current node range touches the frontier of a revealed room side that has an
 * exit timer but no exit zone, and how many turns that timer has left. Setup writes false and -1
 * when the flow manager, its tactic map or the range is missing or empty. Otherwise it scans every
 * revealed room in every direction and stops at the first side whose frontier nodes share a node
 * with the range.
 */
using System;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Flow;
using Rentetor.Tools;
using Rentetor.Tools.ValueTarget;

using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.UI
{
    internal class IsTimedFrontierNodeRangeView : NodeRangeUIView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private BoolTarget _isTimed;
        [SerializeField] private IntTarget _turnsLeft;
        
        private Action OnUpdateCallback => _onUpdateCallback ??= OnUpdate;
        private Action _onUpdateCallback;
        
        protected override void AdditionnalRegister(bool toggle)
        {
            base.AdditionnalRegister(toggle);
        }

        protected override void SetUp(NodeRange instance)
        {
            if (_flow.IsNull() || _flow.TacticMap == null || instance.IsNullOrEmpty())
            {
                _isTimed.SafeSetValue(false);
                _turnsLeft.SafeSetValue(-1);
                return;
            }
            // TryGetTimer runs before the turns value is written, so when no side matches, the out
            // value is -1, the same as in the missing-data case.
            _isTimed.SafeSetValue(TryGetTimer(instance, out var timer));
            _turnsLeft.SafeSetValue(timer);
        }

        private void OnUpdate()
        {
            // Re-applies the current range through SetInstance, which leads back into SetUp.
            SetInstance(Current);
        }
        
        private bool TryGetTimer(NodeRange instance, out int turnsLeft)
        {
            var tilemap = _flow.TilemapGraph;
            var map = _flow.TacticMap;
            
            foreach (var room in tilemap.RevealedRooms)
            {
                foreach (var direction in TilemapGraphComputer.AllDirections)
                {
                    // A side qualifies only if it has a timer and no exit zone. HasExitTimer fills
                    // turnsLeft, and that value is returned unchanged on a match.
                    if (_flow.HasExitTimer(room, direction, out turnsLeft) && !_flow.HasExitZone(room, direction))
                    {
                        // The frontier list comes from a pool and goes back to it when the using
                        // scope ends, once for each qualifying side.
                        using var _ = PoolableList<Node>.Pool(out var frontierNodes);
                        map.FillNextRoomFrontierNodes(room, direction, null, frontierNodes);
                        // The range matches when it shares a node with this side's frontier.
                        if (frontierNodes.ContainsAny(instance))
                        {
                            return true;
                        }
                    }
                }
            }
            // This is reached only after every room and direction fails, so the out value must be
            // set here.
            turnsLeft = -1;
            return false;
        }
    }
}
