/*
 * Contract that answers whether a given weapon system can be used.
 */
using Rentetor.ValleLia.Weapons;

namespace Rentetor.ValleLia.TacticMap
{
    public interface ICanUseWeaponSystem
    {
        bool CanUse(WeaponSystem weaponSystem);
    }
}
