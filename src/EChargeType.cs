/*
 * Charge triggers. Attack is set to 3, so ONeilTurnEnd is 4 and the value 2 is unnamed.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public enum EChargeType
    {
        Turn,
        AttackReceived,
        Attack = 3,
        ONeilTurnEnd
    }
}
