using System;

namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Makes nodes costlier to enter (quicksand, goo): while it is on a node, the weight of the
    /// edges entering the node is multiplied by the factor (see Node.ModifyWeight).
    /// </summary>
    [Serializable]
    public class WeightModifier
    {
        public int factor = 1;
    }
}
