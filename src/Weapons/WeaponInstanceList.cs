/*
 * Asset holding a list of weapon instances through ListValue.
 */
using UnityEngine;
using Values;
using Rentetor.Tools;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "WeaponInstanceList", menuName = "ValleLia/TacticMap/Weapons/WeaponInstanceList")]
    public class WeaponInstanceList : ListValue<WeaponInstance>{}
}
