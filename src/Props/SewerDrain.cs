/*
 * Moves a character through a sewer drain. The character fades out while an enter animation plays,
 * is placed on the target node, then fades back in while an exit animation plays. A static
 * callback shared by every drain tells listeners when the jump starts and when the hidden phase
 * ends.
 */
using System;
using System.Collections;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Props {
    public class SewerDrain : PropModule {
        protected static Action<CharacterInstance, bool> _onJump;
        /// <summary>
        /// Always removes the handler first, so repeated calls with toggle true keep a single
        /// subscription.
        /// </summary>
        public static void Listen(Action<CharacterInstance, bool> jump, bool toggle) {
            _onJump -= jump;
            if (toggle) { _onJump += jump; }
        }

        public IEnumerator Run(CharacterInstance actor, Node target, EDirection exitDirection) {
            actor.View.ShowShadow(false);
            _onJump?.Invoke(actor, true);

            yield return EnterSewers(actor);
            _onJump?.Invoke(actor, false);
            
            yield return ExitSewers(actor, target, exitDirection);
            
            actor.View.ShowShadow(true);
        }

        /// <summary>
        /// The color fade uses the enter animation's duration so both finish together, and the
        /// routine waits for both.
        /// </summary>
        private IEnumerator EnterSewers(CharacterInstance actor) {
            EDirection direction = actor.CurrentDirection;
            float time = actor.View.GetAnimationDuration("enter", direction);
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(actor.View.PlayAnimRoutine("enter", direction, null, false));
            WaitForRentetorCoroutine lerp = CoroutineHelper.StartCoroutine(actor.View.LerpColor(Color.clear, time));
            yield return anim;
            yield return lerp;
        }

        private IEnumerator ExitSewers(CharacterInstance actor, Node target, EDirection direction) {
            // The node changes before the exit animation so the character reappears at the target.
            actor.SetNode(target);
            float time = actor.View.GetAnimationDuration("exit", direction);
            WaitForRentetorCoroutine anim = CoroutineHelper.StartCoroutine(actor.View.PlayAnimRoutine("exit", direction, null, false));
            WaitForRentetorCoroutine lerp = CoroutineHelper.StartCoroutine(actor.View.LerpColor(Color.white, time));
            yield return anim;
            yield return lerp;
        }
    }
}
