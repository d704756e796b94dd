using UnityEngine;
using Values;

namespace Rentetor.ValleLia.Abilities
{
    /// <summary>
    /// Asset holding a shared list of ability contexts, which ability list views show.
    /// </summary>
    [CreateAssetMenu(fileName = "Ability.list.asset", menuName = "ValleLia/Abilities/AbilityList")]
    public class AbilityList : ListValue<AbilityContext>
    {
    }
}
