/*
 * Asset type that holds one WeaponInstance through the shared Reference base.
 */
using UnityEngine;
using Rentetor.Tools.References;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "WeaponInstanceReference", menuName = "ValleLia/TacticMap/Weapons/WeaponInstanceReference")]
    public class WeaponInstanceReference : Rentetor.Tools.References.Reference<WeaponInstance>{}
}
