/*
 * A grid offset paired with a rule value. In the rule enum, no is set explicitly to -1, while
 * none, yes and center take 0, 1 and 2.
 */
using Rentetor.ValleLia.Pathfinding;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap
{
    internal enum YesNoNoneEnum
    {
        none,
        yes,
        center,
        no = -1
    }

    [System.Serializable]
    internal struct NodeRule
    {
        [SerializeField] public Vector2Int offset;
        [SerializeField] public YesNoNoneEnum rule;
    }
}
