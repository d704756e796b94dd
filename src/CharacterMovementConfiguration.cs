/*
 * Holds movement tuning for tactic-map characters as a Unity asset: a move speed, a ground surface
 * cache and three jump curves. GetJumpCurve inspects the step after the current path index and
 * picks a curve by the elevation change of that jump.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap
{
    [CreateAssetMenu(fileName = "CharacterMovementConfiguration",
        menuName = "ValleLia/TacticMap/Characters/CharacterMovementConfiguration")]
    public class CharacterMovementConfiguration : RentetorScriptableObject
    {
        [SerializeField] private float _moveSpeed = 3.5f;
        [SerializeField] private CurveValueRef _jumpOverCurve;
        [SerializeField] private CurveValueRef _jumpUpCurve;
        [SerializeField] private CurveValueRef _jumpDownCurve;
        [SerializeField] private GroundSurfaceCache _groundSurfaceCache;

        internal float MoveSpeed => _moveSpeed;
        internal GroundSurfaceCache GroundSurfaceCache => _groundSurfaceCache;

        internal AnimationCurve GetJumpCurve(PathContext path, out int delta)
        {
            // Only the step to CurrentIndex + 1 is examined; without a jump, null is returned with
            // delta 0.
            bool isJumping = path.HasHorizontalOrVerticalJump(path.path.CurrentIndex + 1);
            delta = 0;
            if (isJumping == false)
            {
                //No need to get the curve, we are not jumping.
                return null;
            }

            // For a jump over, elevation is measured from the node at indexOfJumped to the node at
            // indexOfJump; otherwise from the current node to the next one.
            Node start;
            Node end;
            //Get the nodes where the character is jumping
            if (path.HasJumpOver(path.path.CurrentIndex + 1, out int indexOfJump, out int indexOfJumped))
            {
                //Jump Over, check node elevation for elevation change
                start = path.path.Nodes[indexOfJumped];
                end = path.path.Nodes[indexOfJump];
            }
            else
            {
                //Jump Up / Jump Down
                start = path.path.Nodes[path.path.CurrentIndex];
                end = path.path.NextNode;
            }

            // A positive delta picks the up curve, a negative one the down curve and zero the over
            // curve. When the chosen reference is unassigned, null comes back even though a jump
            // was found.
            delta = start.ElevationDeltaTo(end);
            AnimationCurve jumpCurve;
            if (delta > 0)
            {
                jumpCurve = _jumpUpCurve?.GetValue;
            }
            else if (delta < 0)
            {
                jumpCurve = _jumpDownCurve?.GetValue;
            }
            else
            {
                jumpCurve = _jumpOverCurve?.GetValue;
            }

            return jumpCurve;
        }
    }
}
