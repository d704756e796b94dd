/*
 * Revive outcomes: cannot revive, or play the death or the hit animation.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public enum ECanRevive
    {
        CannotRevive,
        PlayDeath,
        PlayHit
    }
}
