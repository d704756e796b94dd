/*
 * Objective state: ongoing, completed or failed.
 */
namespace Rentetor.ValleLia.TacticMap.Flow
{
    public enum EObjectiveStatus
    {
        OnGoing,
        Completed,
        Failed,
    }
}
