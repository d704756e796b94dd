/*
 * Filter choices for weapon instances by equip state, each with a Self variant.
 */
namespace Rentetor.ValleLia.TacticMap.Characters
{
    public enum EWeaponInstanceFilter
    {
        All,
        Equipped,
        Removed,
        AllSelf,
        EquippedSelf,
        RemovedSelf
    }
}
