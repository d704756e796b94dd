/*
 * Snaps the tactic map camera straight to a configured pixels-per-unit zoom and focus position
 * when the transition runs, and ends in that same step without waiting any frames.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.ValleLia.Characters;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Cameras
{
    internal class CameraZoomTransition : TransitionView
    {
        [SerializeField] TacticMapCamera _camera;
        [SerializeField] int _targetPPU = 68;
        [SerializeField] Vector3 _targetPosition;

        protected override IEnumerator GetRun()
        {
            _camera.SetPPUImmediate(_targetPPU, true);
            _camera.FocusImmediate(_targetPosition);
            yield break;
        }
    }
}
