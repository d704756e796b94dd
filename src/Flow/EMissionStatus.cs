/*
 * Mission state: ongoing, victory or defeat.
 */
namespace Rentetor.ValleLia.TacticMap.Flow
{
    public enum EMissionStatus
    {
        OnGoing,
        Victory,
        Defeat,
    }
}
