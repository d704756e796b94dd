/*
 * Adapts the hopping vehicle view to a vehicle with two weapons. Walking adds a one-shot start
 * clip over the move loop, and ends with a brake clip unless the path finishes with a jump. For
 * any weapon but bombShell, attacks use a begin, loop and end clip set; otherwise they fall back
 * to the inherited behaviour or do nothing. Hit clips are picked by attack direction, turned when
 * the sprite is mirrored.
 */
using System.Collections;
using System.Collections.Generic;
using Rentetor.Helpers.Coroutines;
using Rentetor.ValleLia.Pathfinding;
using Rentetor.ValleLia.Characters;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    public class ValleLiaInstanceView : SlugnoidInstanceView
    {
        /// <summary>
        /// True for every weapon id other than bombShell.
        /// </summary>
        private bool VulcanCannonEquipped => _weapon != "bombShell";
        
        public override IEnumerator WalkPath(PathContext path)
        {
            _onPathStart?.Invoke(path);
            
            var direction = path.Lines[0].direction;
            OrientedMsAnimation backAnim = GetAnimation("start", direction);
            
            // The move loop for the first line is set here, which is why WalkLine skips it for
            // that line.
            LoopAnim(Move, direction);
            PlayAnim(backAnim, null, direction, false);

            yield return base.WalkPath(path); 
            
            _onPathEnd?.Invoke(path);

            if (!path.HasHorizontalOrVerticalJump(path.path.Nodes.Count - 1))
            {
                // Started without being awaited, so WalkPath returns while the brake clip is still
                // playing.
                CoroutineHelper.StartCoroutine(PlayAnimRoutine("brake", CurrentDirection));
            }
        }

        protected override IEnumerator WalkLine(PathContext path, StraightLine line, List<Helpers.Coroutines.WaitForRentetorCoroutine> routines)
        {
            if (line != path.Lines[0])
            {
                LoopAnim(Move, line.direction);
            }
            
            Debug.Log($"<color=blue>{name}</color> Walk <color=yellow>{line}</color>");
            
            while (path.path.CurrentIndex < line.endIndex)
            {
                // GoToNextNode can advance several indices in one call on a jump-over, so the loop
                // checks the index rather than counting steps.
                yield return GoToNextNode(path, line, routines);
            }
        }
        
        protected override OrientedMsAnimation GetHitAnim(EDirection attackDirection, string attackerWeapon, List<OrientedMsAnimation> compositeAnims,
            out EDirection animDirection)
        {
            // When the sprite is mirrored, vertical attack directions turn counter-clockwise and
            // horizontal ones clockwise.
            if (GetFlipLocal(CurrentDirection))
            {
                if (attackDirection == EDirection.Down || attackDirection == EDirection.Up)
                {
                    attackDirection = attackDirection.RotateCounterClockwise();
                }
                else
                {
                    attackDirection = attackDirection.RotateClockwise();
                }
            }
            
            string dirAnimSuffix = attackDirection.ToString();
            // The clip always plays in the vehicle's own facing; only its name carries the attack
            // side, Hit followed by the direction name.
            animDirection = CurrentDirection;
            string hitAnimName = Hit + dirAnimSuffix;
            return GetAnimation(hitAnimName, CurrentDirection, attackerWeapon);
        }
        
        public override IEnumerator PrepareAttack(EDirection direction)
        {
            if (VulcanCannonEquipped)
            {
                _animPlayer.CancelLoop();
                yield return PlayAnimRoutine("attackBegin", direction, _weapon, false);
            }
            else
            {
                yield break;
            }
        }
        
        public override IEnumerator Attack(EDirection direction)
        {
            if (VulcanCannonEquipped)
            {
                _animPlayer.CancelLoop();
                return PlayAnimRoutine("attackLoop", direction);
            }
            
            // base here is the Slugnoid Attack, which cancels the loop before the character attack
            // runs.
            return base.Attack(direction);
        }
        
        /// <summary>
        /// Unlike the inherited version, no gatling stop sound is played.
        /// </summary>
        public override IEnumerator AfterAttack()
        {
            if (VulcanCannonEquipped)
            {
                yield return PlayAnimRoutine(AttackEnd, CurrentDirection, _weapon, false);
                LoopAnim(Idle, CurrentDirection);
            }
            else
            {
                yield break;
            }
        }

        public override float GetAttackDuration(EDirection direction)
        {
            if (VulcanCannonEquipped)
            {
                // Matches the attackLoop clip that Attack plays for this weapon.
                return GetAnimDuration("attackLoop", direction);
            }
            
            return base.GetAttackDuration(direction);
        }
    }
}
