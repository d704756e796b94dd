/*
 * Record of one ability use: the turn, the user and the ability.
 */
using Rentetor.ValleLia.Abilities;

namespace Rentetor.ValleLia.TacticMap.Characters
{
    public struct AbilityUseEntry
    {
        public int turn;
        public CharacterInstance user;
        public Ability ability;
    }
}
