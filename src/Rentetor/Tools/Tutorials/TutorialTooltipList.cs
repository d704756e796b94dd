using UnityEngine;
using Values;

namespace Rentetor.Tools.Tutorials
{
    /// <summary>
    /// The tutorial tooltips a component offers.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialTooltipList", menuName = "Rentetor/Tutorials/TutorialTooltipList")]
    public class TutorialTooltipList : ListValue<TutorialTooltip>
    {
    }
}
