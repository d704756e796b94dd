/*
 * Interaction condition whose general and per-node checks both return false. As written, it never
 * allows a transition or marks a node.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Flow
{
    [CreateAssetMenu(fileName = nameof(CanPickPrisonerReward), menuName = "ValleLia/TacticMap/Flow/" + nameof(CanPickPrisonerReward))]
    public class CanPickPrisonerReward : CanInteractCondition
    {
        public override bool IsValid()
            => false;

        internal override bool IsValid(Node node) => false;
    }
}
