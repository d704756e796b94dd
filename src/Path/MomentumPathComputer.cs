/*
 * Sets the path's momentum from the direct node distance between origin and target, not from the
 * path length. Owners with a forbidden ability or making a bonus move are blocked from gaining
 * surge. Vehicle moves and paths shorter than two nodes leave momentum untouched.
 */
using Rentetor.ValleLia.Characteristics;
using System.Collections.Generic;
using Rentetor.ValleLia.Abilities;
using UnityEngine;
using Values;

namespace Rentetor.ValleLia.TacticMap.Path
{
    [CreateAssetMenu(fileName = "MomentumPathComputer", menuName = "ValleLia/TacticMap/Path/MomentumPathComputer")]
    public class MomentumPathComputer : PathComputer
    {
        [SerializeField]
        IntValueRef _minDistanceMomentum = new IntValueRef(1);

        [SerializeField]
        IntValueRef _distancePerMomentum = new IntValueRef(2);

        [SerializeField]
        IntValueRef _maxMomentum = new IntValueRef(3);
        [SerializeField]
        IntValue _minimumStraightLineLength;
        [SerializeField]
        IntValue _movementBonus;
        [SerializeField]
        BoolValue _allowSeveralBonusesPerStraightLine;
        [SerializeField]
        List<Ability> _forbiddenAbilities;

        protected override void Compute(PathContext context)
        {
            // Either case blocks surge gain before any momentum is set.
            if (context.Owner.HasAnyAbility(_forbiddenAbilities) ||
                context.Owner.IsBonusMove())
            {
                context.PreventSurgeGain();
                return;
            };

            if (context.path.Nodes.SafeCount() < 2 ||
                context.Owner.IsInVehicle())
                return;

            ComputeDistanceMomentum(context);
        }

        void ComputeDistanceMomentum(PathContext context)
        {
            Rentetor.ValleLia.Pathfinding.Node origin = context.Origin;
            Rentetor.ValleLia.Pathfinding.Node target = context.Target;
            // With the defaults, a distance of 6 gives (6 - 1) / 2 = 2 by integer division, and a
            // distance of 1 or 2 gives 0; the clamp keeps results in 0..3, and a zero divisor
            // skips the division.
            int distance = origin.Distance(target) - _minDistanceMomentum;
            if (_distancePerMomentum != 0)
                distance /= _distancePerMomentum;

            distance = distance.Clamp(0, _maxMomentum);

            context.SetMomentum(distance);
        }
    }
}
