/*
 * Has the context's user activate the interactible prop on the selected node. Run fills the shared
 * interactible context with the map, camera, audio, user and the prop's sound settings, then
 * clears the map view. It starts the user's animation alongside, optionally spends the interact
 * action, runs the prop and removes deactivated props. Only then does it wait for the animation to
 * finish. GetRun logs an error and stops when no interactible module is found on the node.
 */
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Audio;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools.Audio;
using Rentetor.Tools.FSM;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    public class PerformUseInteractible : TransitionView
    {
        [SerializeField] private InteractibleContextReference _context;
        [SerializeField] private TacticMapFlowManager _flow;
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private InteractibleSfxTable _sfxTable;
        [SerializeField] private Values.BoolValue _consumeActionPoint;

        public IEnumerator Run(CharacterInstance unit, Interactible interactible)
        {
            InteractibleContext context = _context.SafeGetObject();
            // Creates and stores a context when the reference is empty, so Run also works before
            // any context exists.
            if (context == null)
            {
                _context.SafeSetObject(context = new InteractibleContext());
            }
            context.TacticMap = _flow.TacticMap;
            context.Camera = _flow.Camera;
            context.AudioPlayer = _audioPlayer;
            context.User = unit;
            _sfxTable.TryGetSfx(interactible, out AudioEvent interactibleSfx, out bool playBeforeAnimDelay);
            context.AudioEvent = interactibleSfx;
            context.PlayBeforeAnimDelay = playBeforeAnimDelay;

            _flow.TacticMap.ClearAllView();

            // The direction from the user's node toward the prop's origin is passed to the
            // activation animation.
            var direction = unit.CurrentNode.DirectionToNotAligned(interactible.Origin);
            WaitForRentetorCoroutine activateAnimation = null;
            if (interactible.HasAnimation)
            {
                // Started without yielding, so the animation plays while the prop runs. It stays
                // null when the prop has no animation.
                activateAnimation = CoroutineHelper.StartCoroutine(unit.View.ActivateInteractible(direction, interactible.UserAnimationOverride));
            }

            // Whether an interact is consumed comes from a shared bool value, read on each run.
            if (_consumeActionPoint.GetValue)
            {
                unit.ConsumeInteract();
            }

            yield return interactible.Run(context);
            // Props deactivated by the run are cleaned before the wait on the animation.
            _flow.TacticMap.CleanDeactivatedProps();

            yield return activateAnimation;
        }

        protected override IEnumerator GetRun()
        {
            var unit = _context.Object.User;
            var node = _context.Object.SelectedNode;
            if (!_flow.TacticMap.TryFindPropModule(node, out Interactible interactible))
            {
                Debug.LogError($"Cannot find an interactible on the node {node} for \"{this}\".", this);
                yield break;
            }

            yield return Run(unit, interactible);
        }
    }
}
