/*
 * Asset type that stores a list of Target values, creatable from Unity's asset menu.
 */
using Values;
using UnityEngine;

namespace Rentetor.ValleLia.TacticMap.Attack
{
    [CreateAssetMenu(fileName = "TargetListValue", menuName = "ValleLia/TacticMap/Attack/TargetListValue")]
    public class TargetListValue : ListValue<Target>
    {
    }
}
