/*
 * Tutorial condition that detects a completed move containing a jump in the first path of the
 * referenced path context.
 */
using Rentetor.ValleLia.Pathfinding;
using Rentetor.Tools.Tutorials;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Tutorials
{
    [CreateAssetMenu(fileName = "HasJumpedCondition.tutoCondition.asset", menuName = "ValleLia/Tutorials/HasJumpedCondition")]
    internal class HasJumpedCondition : TutorialCondition
    {
        [SerializeField] private PathContextReference _pathReference;

        protected override bool Compute()
        {
            // The path must exist and have a positive distance, and its owner must already stand
            // on its target node, so only a finished move is examined.
            if (!_pathReference.SafeTryGetFirstPath(out PathContext path) || path.Distance <= 0
                || path.Owner.IsNull() || path.Target == null
                || path.Target != path.Owner.CurrentNode)
                return false;

            return path.HasAnyJump();
        }
    }
}
