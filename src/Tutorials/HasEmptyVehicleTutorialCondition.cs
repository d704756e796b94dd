/*
 * Tutorial condition that looks for a living, unoccupied vehicle on the current tactic map. When
 * one can be framed on screen, it publishes a rect provider for it through a shared reference.
 * Each evaluation first clears the published provider, then walks the map's vehicles in order and
 * stops at the first one whose rect can be computed. A single lazily created nested provider is
 * reused and retargeted on every evaluation.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools;
using Rentetor.Tools.GUI;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "HasEmptyVehicleTutorialCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HasEmptyVehicleTutorialCondition")]
    internal class HasEmptyVehicleTutorialCondition : TutorialCondition
    {
        [SerializeField] private Flow.TacticMapFlowManager _flow;
        [SerializeField] private RectProviderReference _screenRect;
        [SerializeField] private RectProviderReference _rectProvider;
        
        private VehicleRectProvider _provider;

        private VehicleRectProvider Provider => _provider ?? (_provider = new VehicleRectProvider());

        protected override bool Compute()
        {
            // Cleared first so that a vehicle found by an earlier evaluation is not left published
            // when this one finds none.
            _rectProvider.SetObject(null);

            var map = _flow?.TacticMap;
            if (map == null)
                return false;

            foreach (var vehicle in map.Vehicles)
            {
                if (vehicle.Alive && !vehicle.Occupied)
                {
                    var provider = Provider;
                    provider.ScreenRect = _screenRect;
                    provider.Vehicle = vehicle;

                    if (provider.TryGetWorldRect(out _))
                    {
                        _rectProvider.SetObject(provider);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Computes a vehicle's screen rect from its current node. The screen area comes from the
        /// ScreenRect provider or, when none is set or it fails, from the device safe area. A dead
        /// or missing vehicle gives Rect.zero and false.
        /// </summary>
        private class VehicleRectProvider : IRectProvider
        {
            [SerializeField] private IRectProvider _screen;
            [SerializeField] private VehicleInstance _vehicle;

            public IRectProvider ScreenRect { get => _screen; set => _screen = value; }
            public VehicleInstance Vehicle { get => _vehicle; set => _vehicle = value; }

            public bool TryGetWorldRect(out Rect rect)
            {
                if (_vehicle == null || !_vehicle.Alive)
                {
                    rect = Rect.zero;
                    return false;
                }

                Rect screen;
                if (ScreenRect is null || !ScreenRect.TryGetWorldRect(out screen))
                    screen = Screen.safeArea;

                Camera camera = CameraUtility.main;
                rect = Vehicle.CurrentNode.GetScreenPositionRect(camera, screen);
                return true;
            }
        }
    }
}
