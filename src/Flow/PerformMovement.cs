/*
 * Moves the selected character along a path taken from the range cache. The path reference only
 * supplies the target, and the move goes ahead only when the cached range marks that target valid.
 * If either end of the path is off screen, the camera refocuses in parallel. The unit then walks
 * the path, path post-processing runs and the flow tries to reveal the next room. Afterwards the
 * current paths of both factories are reset.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.TacticMap.Cameras;
using Rentetor.ValleLia.TacticMap.Path;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class PerformMovement : TransitionView
    {
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] protected CharacterInstanceReference _selectedCharacter;
        [SerializeField] private PathFactory _pathFactory;
        [SerializeField] private PathFactory _bonusPathFactory;
        [SerializeField] private PathPostProcess _postProcess;
        [SerializeField] private TacticMapView _view;
        [SerializeField] private TacticMapCamera _camera;
        [SerializeField] private PathContextReference _pathReference;
        [SerializeField] private UnitsRangeCache _rangeCache;

        /// <summary>
        /// Bonus moves use their own factory. AfterTransition resets both factories, whichever one
        /// was used.
        /// </summary>
        private PathFactory CurrentFactory => IsBonusMovement ? _bonusPathFactory : _pathFactory;
        private bool IsBonusMovement
        {
            get => _selectedCharacter.Object != null && _selectedCharacter.Object.IsBonusMove();
        }

        protected override IEnumerator GetRun()
        {
            PathContext path = _pathReference.SafeGetPath(_selectedCharacter.Object);
            PathContext computedPath = null;
            // Every lookup must succeed. A missing path, target, cached range or validity entry,
            // or a false validity, leaves computedPath null and ends the run.
            if (path != null && path.Target != null && _rangeCache.TryGetRange(_selectedCharacter.Object, out UnitRange range) && range.computedValidPaths.TryGetValue(path.Target, out bool isPathValid) && isPathValid)
            {
                range.computedPaths.TryGetValue(path.Target, out computedPath);
            }
            // Also stops when the cached path belongs to a character other than the selected one.
            if (computedPath == null || _selectedCharacter.Object != computedPath.Owner || computedPath.Owner == null)
            {
                yield break;
            }
            if (!_camera.IsInViewport(computedPath.Owner.transform) || !_camera.IsInViewport(computedPath.Target.ElevatedPosition))
            {
                // Started as a separate coroutine and not yielded, so the camera pans while the
                // unit moves.
                CoroutineHelper.StartCoroutine(_camera.FocusPath(computedPath));
            }

            yield return computedPath.Owner.SetPath(computedPath);

            yield return _postProcess.PostProcess(computedPath);

            yield return _flow.TryRevealNextRoom();
        }

        protected override void AfterTransition()
        {
            _pathFactory.CurrentPath.Reset();
            _bonusPathFactory.CurrentPath.Reset();
        }
    }
}
