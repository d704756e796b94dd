/*
 * Whether a status transaction adds a status or consumes one.
 */
namespace Rentetor.ValleLia.TacticMap.Characters
{
    public enum EStatusTransaction
    {
        Add,
        Consume
    }
}
