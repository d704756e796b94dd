/*
 * Kinds of target an attack can hit, with None as the last value.
 */
namespace Rentetor.ValleLia.TacticMap.Attack
{
    public enum ETargetType
    {
        Character,
        Destructible,
        Vehicle,
        BossModule,
        Miner,
        None
    }
}
