/*
 * Animates a vehicle that moves by hopping and fires a gatling-style weapon. Movement runs node by
 * node through GoToNextNode: it works out the step duration, collapsing a jump-over into one step,
 * wraps the movement in a three-phase jump animation when the step is a jump, lerps position and
 * depth, then marks the node reached. Attacks are split into a start clip with a start sound, the
 * base attack, and an end clip with a stop sound before returning to idle. AllAnims lists the clip
 * names this view needs, with the single jump clip replaced by its three phases.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Characters;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    [AddComponentMenu("ValleLia/TacticMap/Vehicles/SlugnoidInstanceView")]
    public class SlugnoidInstanceView : CharacterInstanceView
    {
        [SerializeField] private FxHandle _jumpFrontFx;
        [SerializeField] private FxHandle _jumpBackFx;
        
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _gatlingStart;
        [SerializeField] private AudioEvent _gatlingStop;
        
        protected const string StartSuffix = "Start";
        protected const string LoopSuffix = "Loop";
        protected const string EndSuffix = "End";
        
        protected const string JumpStart = "jumpStart";
        protected const string JumpLoop = "jumpLoop";
        protected const string JumpEnd = "jumpEnd";
        protected const string AttackStart = "attackStart";
        protected const string AttackEnd = "attackEnd";

        private static List<string> _allAnims;

        public new static List<string> AllAnims
        {
            get
            {
                // Built once on first access and cached in a static field, so one list is shared
                // by every instance.
                if (_allAnims == null)
                {
                    _allAnims = new List<string>(CharacterInstanceView.AllAnims);
                    _allAnims.Remove(CharacterInstanceView.Jump);
                    _allAnims.Add(JumpStart);
                    _allAnims.Add(JumpLoop);
                    _allAnims.Add(JumpEnd);
                    _allAnims.Add(AttackStart);
                    _allAnims.Add(AttackEnd);
                }

                return _allAnims;
            }
        }
        
        public override IEnumerator PrepareAttack(EDirection direction)
        { 
            _animPlayer.CancelLoop();
            _audioPlayer.SafePlay(_gatlingStart, transform);
            yield return PlayAnimRoutine(AttackStart, direction, _weapon, false);
        }

        public override IEnumerator Attack(EDirection direction)
        {
            _animPlayer.CancelLoop();
            return base.Attack(direction);
        }
        
        public override IEnumerator AfterAttack()
        {
            _audioPlayer.SafePlay(_gatlingStop, transform);
            yield return PlayAnimRoutine(AttackEnd, CurrentDirection, _weapon, false);
            LoopAnim(Idle, CurrentDirection);
        }
        
        protected override IEnumerator GoToNextNode(PathContext path, StraightLine line, List<WaitForRentetorCoroutine> routines)
        {
            // Looks one index ahead because the step being taken ends at CurrentIndex + 1.
            var jump = path.HasHorizontalOrVerticalJump(path.path.CurrentIndex + 1);
            // Called before _onPath is raised so listeners get the final duration, 0.5 for a
            // normal step or 0.8 for a jump-over.
            float duration = GetMoveDurationAndCheckJumpOver(path);
            _onPath?.Invoke(path, line.direction, jump, duration);

            if (jump)
            {
                yield return StartJumpAnim(line);
            }

            yield return PerformMovement(path, duration);
            // After the move the sprite takes the destination's depth, replacing the larger of
            // both depths used while moving.
            _spriteRenderer.sortingOrder = path.path.NextNode.Coordinates.z;

            if (jump)
            {
                yield return WaitForJumpEnd(path, line);
                LoopAnim(Move, line.direction);
            }
            
            ReachCurrentNode(path);
            SetPosition(CurrentNode.ElevatedPosition);
        }

        private float GetMoveDurationAndCheckJumpOver(PathContext path)
        {
            float duration = 0.5f;
            
            if (path.HasJumpOver(path.path.CurrentIndex + 1, out int destinationIndex, out int jumpedOverCount))
            {
                // Calls OnReachedNode while CurrentIndex + 1 is short of destinationIndex, so the
                // move that follows targets the landing node instead of each node in between.
                while (path.path.CurrentIndex + 1 < destinationIndex)
                {
                    path.path.OnReachedNode();
                }
                
                duration = 0.8f;
            }

            return duration;
        }

        private IEnumerator StartJumpAnim(StraightLine line)
        {
            OrientedMsAnimation jumpStartAnim = GetAnimation(JumpStart, line.direction);
            HideShadow();
            
            // If the start clip cannot be played, no effect is spawned and the jump goes straight
            // to its loop.
            if (PlayAnim(jumpStartAnim, null, line.direction, false))
            {
                FxHandle fx = IsFront(line.direction) ? _jumpFrontFx : _jumpBackFx;
                // Front-facing jumps raise the effect by 1/68 of a unit; back-facing ones use the
                // transform position as is.
                Vector3 offset = IsFront(line.direction) ? transform.position + 1f/68 * Vector3.up : transform.position;
                int sortingOrder = Renderer.sortingOrder;
                CoroutineHelper.StartCoroutine(FxPlayer.Play(fx.Get(offset, GetFlip(line.direction), sortingOrder, Renderer.sortingLayerName)));
                
                // Polls IsLooping each frame before switching to the jump loop.
                while (!IsLooping())
                {
                    yield return null;
                }
            }

            LoopAnim(JumpLoop, line.direction);
        }
        
        private IEnumerator WaitForJumpEnd(PathContext path, StraightLine line)
        {
            while (!IsLooping())
            {
                yield return null;
            }

            OrientedMsAnimation jumpEndAnim = GetAnimation(JumpEnd, line.direction);
            // The shadow hidden at jump start is shown again here, before _onJumpEnd listeners
            // run.
            HideShadow(false);
            _onJumpEnd?.Invoke(path);
            
            if (PlayAnim(jumpEndAnim, null, line.direction, false))
            {
                while (!IsLooping())
                {
                    yield return null;
                }
            }
        }

        private IEnumerator PerformMovement(PathContext path, float duration)
        {
            float timer = 0;
            var current = CurrentNode;
            var nextNode = path.path.NextNode;
            var initialPosition = transform.position;
            var targetPosition = nextNode.ElevatedPosition;

            // While moving between nodes of different depth the sprite uses the larger z, so it is
            // not drawn behind the higher node.
            _spriteRenderer.sortingOrder = Mathf.Max(current.z, nextNode.z);

            while (timer < duration)
            {
                timer += Time.deltaTime;
                // Clamping makes the last frame land exactly on the target; e.g. with duration 0.5
                // and frames of 0.3 s, t goes 0.6 then 1.0 instead of 1.2.
                float t = Mathf.Clamp(timer / duration, 0f, 1f);
                var position = Vector3.Lerp(initialPosition, targetPosition, t);
                float zPosition = Mathf.Lerp(current.z, nextNode.z, t);
                SetPosition(position, zPosition);

                yield return null;
            }
        }
    }
}
