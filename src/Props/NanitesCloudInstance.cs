/*
 * Animates a nanites cloud prop through a fixed sequence of clips. Reveal plays an appear clip and
 * loops a wait clip, and StartLoop plays a start clip and then loops idle. Attack plays an attack
 * clip and returns to idle without blocking, and Disappear plays an end clip and hides the sprite.
 * RevealImmediate jumps straight to the idle loop. Every clip comes from the Handle fields, which
 * all read the same animation table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Extensions;
using UnityEngine;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Characters;
using Rentetor.Helpers.Coroutines;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Props
{

    public class NanitesCloudInstance : MonoBehaviour
    {
        [Header("Behaviours")]
        [SerializeField] private SpriteRenderer _renderer;
        [SerializeField] private CharacterAnimPlayer _animPlayer;
        [SerializeField] private DepthSortable _depthSortable;

        #region Anims
        /// <summary>
        /// Binds each serialized handle below to one fixed table id.
        /// </summary>
        [Serializable]
        class Handle : AnimHandle
        {
            protected override string GetTableId()
            {
                return "trevor";
            }
        }

        [Header("Anims")]
        [SerializeField] private Handle _appear;
        [SerializeField] private Handle _wait;
        [SerializeField] private Handle _start;
        [SerializeField] private Handle _idle;
        [SerializeField] private Handle _attack;
        [SerializeField] private Handle _end;
        #endregion


        public void Init(Node origin)
        {
            name = $"Trampoline [{origin}]";
            transform.position = origin.ElevatedPosition;
            _depthSortable.CurrentNode = origin;
        }

        public IEnumerator Reveal(int waitFrames)
        {
            // Waits the given number of frames before showing anything.
            yield return Tick.WaitForFrames(waitFrames);
            _animPlayer.InitTick();
            _renderer.SafeSetAlpha(1f);
            yield return _animPlayer.PlayRoutine(_appear.GetOrientedAnim(), false);
            _animPlayer.Loop(_wait.GetOrientedAnim(), false);
        }


        public IEnumerator StartLoop()
        {
            yield return _animPlayer.PlayRoutine(_start.GetOrientedAnim(), false);
            _animPlayer.Loop(_idle.GetOrientedAnim(), false, true);
        }

        public void Attack()
        {
            // Starts the animation on the coroutine helper and returns at once, so callers do not
            // wait for the attack clip.
            CoroutineHelper.StartCoroutine(AttackAnim());
        }

        public IEnumerator Disappear()
        {
            // Cancels the current loop before the end clip plays, and the sprite is hidden only
            // after that clip finishes.
            _animPlayer.CancelLoop();
            yield return _animPlayer.PlayRoutine(_end.GetOrientedAnim(), false);
            _renderer.SafeSetAlpha(0f);
        }

        public void RevealImmediate()
        {
            _animPlayer.InitTick();
            _animPlayer.Loop(_idle.GetOrientedAnim(), false, true);
            _renderer.SafeSetAlpha(1f);
        }

        private IEnumerator AttackAnim()
        {
            yield return _animPlayer.PlayRoutine(_attack.GetOrientedAnim(), false);
            _animPlayer.Loop(_idle.GetOrientedAnim(), false, true);
        }
    }
}
