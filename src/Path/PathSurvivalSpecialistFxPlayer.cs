/*
 * Plays an extra effect on the node a unit is leaving when the survival specialist graph computer
 * reports a climb bonus for that step. The step handler is registered in Awake and removed in
 * OnDestroy. Units without a ground surface cache are skipped.
 */
using System;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class PathSurvivalSpecialistFxPlayer : MonoBehaviour
    {
        [SerializeField] private SurvivalSpecialistGraphComputer _survivalSpecialistGraphComputer;
        [SerializeField] private FxHandle _fx;
        
        private Action<PathContext, EDirection, bool, float> _onPathAction;
        private Action<PathContext, EDirection, bool, float> OnPathAction => _onPathAction ?? (_onPathAction = PlayWalkingFx);
        private void Awake()
        {
            Register(true);
        }

        private void OnDestroy()
        {
            Register(false);
        }

        private void Register(bool toggle)
        {
            CharacterInstanceView.Listen(null, OnPathAction, null, null, toggle);
        }

        protected void PlayWalkingFx(PathContext path, EDirection direction, bool jump, float duration)
        {
            var groundCache = path?.Owner?.View?.MoveConfiguration?.GroundSurfaceCache;
            if (groundCache == null) return;
            
            CharacterInstance unit = path.Owner;
            Node source = unit.CurrentNode;
            Node destination = path.path.NextNode;
            // Only a step from the current node to the path's next node that the computer reports
            // as a climb bonus gets the effect.
            if (!_survivalSpecialistGraphComputer.HasClimbBonus(path, unit, source, destination)) return;

            FxConfig config;
            // When the surface reports sorting for the source node, the effect draws two orders
            // above it on that layer; otherwise the handle's default placement is used.
            if (groundCache.TryGetSurfaceSorting(source, out var sortingLayer, out var sortingOrder)) config = _fx.Get(source.ElevatedPosition, false, sortingOrder + 2, sortingLayer);
            else config = _fx.Get(source.ElevatedPosition);
            CoroutineHelper.StartCoroutine(config.Play());
        }
    }
}
