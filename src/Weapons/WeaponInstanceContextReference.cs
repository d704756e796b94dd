/*
 * Asset type that holds a WeaponInstanceContext through the shared Reference base and can be
 * created from the asset menu.
 */
using UnityEngine;
using Rentetor.Tools.References;
using Rentetor.ValleLia.TacticMap.Weapons.UI;

namespace Rentetor.ValleLia.TacticMap.Weapons
{
    [CreateAssetMenu(fileName = "WeaponInstanceContextReference", menuName = "ValleLia/TacticMap/Weapons/WeaponInstanceContextReference")]
    public class WeaponInstanceContextReference : Rentetor.Tools.References.Reference<WeaponInstanceContext>{}
}
