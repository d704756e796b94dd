/*
 * Plays sound for whatever node the pointer rests on. NeedsRedraw records the hovered node and
 * always asks for a redraw; FetchAndDraw then plays a one-shot cue for things still usable and
 * starts a routine for the ongoing sound, and OnClear stops the stored player and that routine. An
 * occupied vehicle takes precedence over props, and among the props on the node only the first
 * with a table entry is played.
 */
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Audio;
using Rentetor.ValleLia.TacticMap.Flow;
using UnityEngine;
using Rentetor.Tools;
using Rentetor.Tools.Audio;

namespace Rentetor.ValleLia.TacticMap.Props
{
    public class HoveredPropIdleSfx : SubGraphPainter
    {
        private Node Current { get; set; }
        private IAudioEventPlayer Player { get; set; }
        private WaitForRentetorCoroutine Routine { get; set; }
        
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private PropIdleSfxTable _sfxTable;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _vehicleHover;
        [SerializeField] private VehicleAudioParameterTable _vehicleParam;
        [SerializeField] private AudioEvent _interactibleHover;
        
        protected override bool NeedsRedraw(Node target)
        {
            // Stored here because FetchAndDraw takes no node argument.
            Current = target;
            
            return true;
        }

        protected override void OnClear()
        {
            if (Player != null)
            {
                Player.Stop();
                Player = null;
            }
            
            Routine.SafeStopIfRunning();
        }
        
        internal override void FetchAndDraw()
        {
            TacticMapGraph graph = _flow?.TilemapGraph?.Graph;
            if (graph == null || Current == null) return;
            
            // && binds tighter than ||, so each line is one test: a free vehicle, a prisoner not
            // yet rescued, or a switch that can be activated; the first match short-circuits the
            // rest.
            if (graph.TryFindVehicleOnNode(Current, out VehicleInstance vehicle) && !vehicle.Occupied
            || graph.TryFindPrisoner(Current, out PrisonerInstance prisoner) && !prisoner.Rescued
            || graph.TryFindPropModule(Current, out InteractibleSwitch interactible) && interactible.CanBeActivated)
                _audioPlayer.SafePlay(_interactibleHover, Current.ElevatedPosition);
            
            // Returns early so an occupied vehicle's hover loop replaces any prop sound on the
            // same node.
            if (graph.TryFindVehicleOnNode(Current, out VehicleInstance existing) && existing.Occupied)
            {
                Routine = CoroutineHelper.StartCoroutine(Play(existing));
                return;
            }
            
            using (PoolableList<Prop>.Pool(out List<Prop> props))
            {
                PropsCache.FillPropsContaining(graph, Current, props);
                foreach (Prop prop in props)
                    if (_sfxTable.TryGetSfx(prop, out AudioEvent sfx, out bool loop))
                    {
                        Routine = CoroutineHelper.StartCoroutine(Play(sfx, loop, prop.Origin.ElevatedPosition));
                        return;
                    }
            }
        }

        private System.Collections.IEnumerator Play(AudioEvent sfx, bool loop, Vector3 world)
        {
            // A looping sound restarts each time PlayRoutine finishes and runs until OnClear stops
            // Routine; Player is never set on this branch.
            if (loop) // Infinite loop
            {
                while (true) yield return _audioPlayer.PlayRoutine(sfx, world);
            }

            // Kept so OnClear can stop a one-shot sound that is still playing.
            Player = _audioPlayer.Play(sfx, world);
        }

        private System.Collections.IEnumerator Play(VehicleInstance vehicle)
        {
            using (PoolableDictionary<string, float>.Pool(out Dictionary<string, float> parameters))
            {
                _vehicleParam.Fill(vehicle, parameters);
                // The position is read once, when the routine starts.
                Vector3 world = vehicle.transform.position;
                while (true) yield return _audioPlayer.PlayRoutine(_vehicleHover, world);
            }
        }
    }
}
