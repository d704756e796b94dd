/*
 * Holds the character instance that triggered a perpetual action.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public struct SPerpetualAction
    {
        public CharacterInstance triggered;
    }
}
