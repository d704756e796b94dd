/*
 * Attack categories: standard, synchronization or extra.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public enum EAttackType
    {
        Standard,
        Synchronization,
        Extra
    }
}
