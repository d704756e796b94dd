using UnityEngine;

namespace Rentetor.Tools.Stats
{
    /// <summary>
    /// A kind of count kept per character across missions (knock-outs, frags, synchronizations);
    /// the asset is the key the stat tables store the values under.
    /// </summary>
    [CreateAssetMenu(fileName = "Statistic", menuName = "Rentetor/Stats/Statistic")]
    public class Statistic : RentetorScriptableObject
    {
    }
}
