/*
 * Plays the sounds, ground effects and surge animations that follow a unit along its path. Awake
 * registers handlers for path start, each step, path end, jump end, jumps and sewer transitions,
 * and OnDestroy removes them. On each step the component plays jump audio if the step is a jump,
 * then tries the surge animation for non-enemy units. It then plays surface effects from the
 * unit's ground surface cache, spreading dust and a footstep over the step's duration. Surge
 * animation names are built from "surge", a jump or line suffix, and a direction variant.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Fx;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.TacticMap.Props;
using Rentetor.Tools;
using Rentetor.Tools.Audio;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Path
{
    internal class PathFxPlayer : MonoBehaviour
    {
        /// <summary>
        /// When set, surge effects play on every non-enemy step instead of only on steps past the
        /// path's cost.
        /// </summary>
        [SerializeField] private bool _alwaysPlaySurgeFx;

        [SerializeField] private float _shakeIntensity = 0.1f;
        [SerializeField] private float _shakeDuration = 0.3f;

        [Header("Audio")]
        [SerializeField] private AudioPlayer _audioPlayer;
        [SerializeField] private AudioEvent _jumpAudio;
        [SerializeField] private AudioEvent _surgeAudio;
        [SerializeField] private AudioEvent _sewerIn;
        [SerializeField] private float _sewerInDelay;
        [SerializeField] private AudioEvent _sewerOut;
        [SerializeField] private float _sewerOutDelay;

        private System.Action<PathContext> _onPathStartAction;
        private System.Action<PathContext, EDirection, bool, float> _onPathAction;
        private System.Action<PathContext> _onPathEndAction;
        private System.Action<PathContext> _onJumpEndAction;
        private System.Action<CharacterInstance> _onJumpAction;
        private System.Action<CharacterInstance, bool> _onSewerAction;

        /// <summary>
        /// Each handler delegate is created once and kept, so registering and unregistering pass
        /// the same instances.
        /// </summary>
        private System.Action<PathContext> OnPathStartAction => _onPathStartAction ?? (_onPathStartAction = OnPathStart);
        private System.Action<PathContext, EDirection, bool, float> OnPathAction => _onPathAction ?? (_onPathAction = PlayWalkingFx);
        private System.Action<PathContext> OnPathEndAction => _onPathEndAction ?? (_onPathEndAction = OnPathEnd);
        private System.Action<PathContext> OnJumpEndAction => _onJumpEndAction ?? (_onJumpEndAction = OnJumpEnd);
        private System.Action<CharacterInstance> OnJumpAction => _onJumpAction ?? (_onJumpAction = OnJump);
        private System.Action<CharacterInstance, bool> OnSewerAction => _onSewerAction ?? (_onSewerAction = OnSewer);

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
            CharacterInstanceView.Listen(OnPathStartAction, OnPathAction, OnPathEndAction, OnJumpEndAction, toggle);
            CharacterInstanceView.Listen(OnJumpAction, toggle);
            SewerDrain.Listen(OnSewerAction, toggle);
        }

        protected void PlayWalkingFx(PathContext path, EDirection direction, bool jump, float duration)
        {
            // A missing link anywhere in the chain leaves groundCache null. The step then falls
            // back to the plain jump sound and skips surface effects.
            var groundCache = path?.Owner?.View?.MoveConfiguration?.GroundSurfaceCache;
            if (jump)
            {
                // With a ground cache, the jump sound comes from the surface; without one, the
                // component's own jump audio plays on the owner.
                if(groundCache.IsNotNull()) groundCache.PlayAudio(path, path.Owner.transform.position, EWalkingFxType.Jump);
                else _audioPlayer.Play(_jumpAudio, path.Owner.transform);
            }

            // Surge does not depend on the ground cache, so it is tried before the null return
            // below.
            TryPlaySurgeFx(path);

            if (groundCache == null) return;

            var sourceNode = path.Owner.CurrentNode;
            // The first surface effect plays right away at the node being left.
            TryPlaySurfaceFx(path, groundCache, sourceNode, direction);

            // Jump steps get only that immediate surface effect, with no dust or footsteps.
            if (jump) return;
            
            var destinationNode = path.path.NextNode;
            var offsetVec = TilemapGraphComputer.GetCoordinatesOffset(direction);
            // The footstep offset is derived from the direction's grid offset, scaled by the
            // cache's second-footstep magnitude; the two dust effects use no offset.
            var offset = Vector3.one.Multiply(offsetVec.x, offsetVec.y) * groundCache.SecondFootstepOffsetMagnitude;
            // With duration 0.9, dust plays at the source after 0.3 s. The offset footstep plays
            // at the destination after 0.45 s, and dust plays at the destination after 0.6 s.
            CoroutineHelper.StartCoroutine(WaitAndPlayWalkingFx(path, groundCache, sourceNode, direction, duration / 3, Vector3.zero, EWalkingFxType.Dust));
            CoroutineHelper.StartCoroutine(WaitAndPlayWalkingFx(path, groundCache, destinationNode, direction, 2 * duration / 3, Vector3.zero, EWalkingFxType.Dust));
            CoroutineHelper.StartCoroutine(WaitAndPlayWalkingFx(path, groundCache, destinationNode, direction, duration / 2, offset, EWalkingFxType.Footstep));
        }

        private IEnumerator WaitAndPlayWalkingFx(PathContext path, GroundSurfaceCache groundCache, Node node, EDirection direction, float duration, Vector3 offset = default, EWalkingFxType fxType = EWalkingFxType.None)
        {
            // The owner's position is read after the wait, so the effect lands where the unit is
            // at that moment, plus the offset, and not where the step began.
            yield return new RentetorWaitForSeconds(duration);
            TryPlaySurfaceFx(path, groundCache, node, direction, offset, fxType);
        }

        protected virtual void TryPlaySurfaceFx(PathContext path, GroundSurfaceCache groundCache, Node node, EDirection direction, Vector3 offset = default, EWalkingFxType fxType = EWalkingFxType.None)
        {
            // The pooled list is released when the using block ends; every config's Play coroutine
            // is started before that.
            using (PoolableList<FxConfig>.Pool(out var configs))
            {
                // Nothing plays when the cache reports no effects for this node, direction,
                // position and type.
                if(!groundCache.TryGetSurfaceFxs(path, node, direction, path.Owner.transform.position + offset, configs, fxType)) return;
                foreach (var config in configs) CoroutineHelper.StartCoroutine(config.Play());
            }
        }

        private void OnPathStart(PathContext path)
        {
            var groundCache = path?.Owner?.View?.MoveConfiguration?.GroundSurfaceCache;
            if(groundCache == null) return;
            groundCache.PlayAudio(path, path.Owner.transform.position, EWalkingFxType.MoveStart);
        }

        private void OnPathEnd(PathContext path)
        {
            // Surge for the final step is tried before the ground check, the same order as in the
            // per-step handler.
            TryPlaySurgeFx(path);
            
            var groundCache = path?.Owner?.View?.MoveConfiguration?.GroundSurfaceCache;
            if(groundCache == null) return;
            groundCache.PlayAudio(path, path.Owner.transform.position, EWalkingFxType.MoveEnd);
        }

        private void OnJumpEnd(PathContext path)
        {
            // This handler checks the owner explicitly before reading the view chain.
            if (path == null || path.Owner.IsNull()) return;

            var groundCache = path.Owner.View?.MoveConfiguration?.GroundSurfaceCache;
            if (groundCache.IsNotNull())
            {
                var unit = path.Owner;
                var node = unit.CurrentNode;
                var direction = unit.CurrentDirection;
                // Landing effects use the node's elevated position rather than the transform, so
                // they sit on the tile where the unit landed.
                var position = unit.CurrentNode.ElevatedPosition;
                using (PoolableList<FxConfig>.Pool(out var configs))
                {
                    // The land configs are fetched and played before the list goes back to the pool.
                    if (groundCache.TryGetSurfaceFxs(path, node, direction, position, configs, EWalkingFxType.Land))
                        foreach (var config in configs) CoroutineHelper.StartCoroutine(config.Play());
                }
            }

            // The surgeImpact effect plays only for non-enemy units without a vehicle, and only
            // when PlaySurgeFx allows it.
            if (path?.Owner == null || path.Owner.IsEnemy() || path.Owner.Vehicle != null || !PlaySurgeFx(path)) return;
            CoroutineHelper.StartCoroutine(new FxConfig
            {
                animName = "surgeImpact",
                worldPos = path.Owner.CurrentNode.ElevatedPosition
            }.Play());
        }

        private void TryPlaySurgeFx(PathContext path)
        {
            // Enemies and units riding a vehicle never get surge effects.
            if(path?.Owner == null || path.Owner.IsEnemy() || path.Owner.Vehicle != null) return;
            if(!PlaySurgeFx(path)) return;
            int index = path.path.CurrentIndex;
            var config = GetSurgeFx(path, out bool flip, out var variant);
            Node node = path.Owner.CurrentNode;
            bool jumpCurrentNode = path.HasJumpTo(index);
            // The first step past the cost starts the surge with a camera shake, the surge sound
            // and a surgeStart animation; with cost 3 this is index 4. Even with
            // _alwaysPlaySurgeFx set, the start effects fire only at that index.
            if (index == path.Cost + 1)
            {
                CoroutineHelper.StartCoroutine(CamShake.Shake(_shakeIntensity, _shakeDuration));
                _audioPlayer.Play(_surgeAudio, path.Owner.transform);
                CoroutineHelper.StartCoroutine(new FxConfig
                {
                    animName = "surgeStart" + variant,
                    flip = flip,
                    worldPos = node.ElevatedPosition
                }.Play());
            }

            // The segment animation is skipped only when the current index has a jump to it and
            // also equals path.Distance.
            if (!jumpCurrentNode || path.Distance != index)
            {
                bool jump = path.HasHorizontalOrVerticalJump(index + 1);
                bool lastJump = path.IsLastJump(index + 1);
                CoroutineHelper.StartCoroutine(WaitAndPlay(config, jump, lastJump));
            }
        }

        private IEnumerator WaitAndPlay(FxConfig config, bool jump, bool lastJump)
        {
            // When the next step is a horizontal or vertical jump, the animation waits two frames
            // before playing.
            if (jump) yield return Tick.WaitForFrames(2);
            yield return config.Play();
        }

        private FxConfig GetSurgeFx(PathContext path, out bool flip, out string variant)
        {
            string anim = "surge";
            Node node = path.Owner.CurrentNode;
            int index = path.path.CurrentIndex;
            bool angle = PathLineView.TryGetAngle(path, index, out var first, out var second);
            bool jump = path.HasHorizontalOrVerticalJump(path.path.CurrentIndex + 1);
            // For jumps, second is overwritten with first, so the flip and the variant are both
            // derived from first.
            if (jump) second = first;
            // flip is the opposite of the character view's flip for that direction.
            flip = !CharacterInstanceView.GetFlip(second);
            if (jump)
            {
                anim += GetJumpSuffix(path, index);
            }
            else
            {
                // clockwise is true when rotating second clockwise yields first.
                bool clockwise = second.RotateClockwise() == first;
                anim += GetLineSuffix(path, index, angle, clockwise, flip);
            }
            variant = GetVariant(second);
            // Example: a bend with clockwise true, flip false and a Left or Right second gives
            // "surge" + "TurnRight" + "B" = "surgeTurnRightB".
            anim += variant;
            return new FxConfig
            {
                animName = anim,
                worldPos = node.ElevatedPosition,
                flip = flip
            };
        }

        private string GetJumpSuffix(PathContext path, int index)
        {
            string suffix = "Jump";
            if (path.HasJumpOver(index + 1, out int offNode, out int landingNode))
            {
                var nodes = path.path.Nodes;
                var off = nodes.SafeGet(offNode);
                var land = nodes.SafeGet(landingNode);
                var elevation = off.ElevationDeltaTo(land);
                // For a jump over, a nonzero elevation change between the take-off node and the
                // landing node adds "Far"; a level jump over stays "Jump".
                if (elevation != 0) suffix += "Far";
            }
            else
            {
                var nodes = path.path.Nodes;
                var first = nodes.SafeGet(index);
                var second = nodes.SafeGet(index + 1);
                int elevation = first.ElevationDeltaTo(second);
                // A zero delta counts as Up, and any delta other than ±1 gives Two. For example,
                // -1 gives JumpDownOne, 2 gives JumpUpTwo and 0 gives JumpUpTwo.
                if (elevation < 0) suffix += "Down";
                else suffix += "Up";
                if (Mathf.Abs(elevation) == 1) suffix += "One";
                else suffix += "Two";
            }
            return suffix;
        }

        private string GetLineSuffix(PathContext path, int index, bool angle, bool clockwise, bool flip)
        {
            string result = string.Empty;
            if (angle)
            {
                result += "Turn";
                // "Right" when exactly one of clockwise and flip is true, "Left" otherwise.
                result += clockwise != flip ? "Right" : "Left";
            }
            else if (index == path.Distance)
            {
                // The step whose index equals path.Distance uses a half line instead of a full
                // one.
                result += "HalfLine";
            }
            else
            {
                result += "Line";
            }
            return result;
        }

        private string GetVariant(EDirection direction)
        {
            switch (direction)
            {
                // Right and Left map to "B"; every other direction maps to "A".
                default: return "A";
                case EDirection.Right:
                case EDirection.Left: return "B";
            }
        }

        private bool PlaySurgeFx(PathContext path)
        {
            // Enemies never play surge, even with _alwaysPlaySurgeFx set.
            if(path.Owner.IsEnemy()) return false;
            if (_alwaysPlaySurgeFx) return true;
            // Otherwise surge plays only once the current index passes the cost: with cost 3,
            // index 3 returns false and index 4 returns true.
            return path.path.CurrentIndex > path.Cost;
        }

        private void OnJump(CharacterInstance unit)
        {
            _audioPlayer.SafePlay(_jumpAudio, unit);
        }

        private void OnSewer(CharacterInstance unit, bool sewerIn)
        {
            var audio = sewerIn ? _sewerIn : _sewerOut;
            float delay = sewerIn ? _sewerInDelay : _sewerOutDelay;
            // Entering or leaving a sewer reuses the jump sound, then plays the matching sewer
            // sound after its own delay.
            OnJump(unit);
            _audioPlayer.SafePlay(audio, unit, delay);
        }
    }
}
