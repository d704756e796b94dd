/*
 * Targeting modes for special actions: none, attack, characters, vehicles, chained attacks,
 * interactibles, a character plus a node, and players.
 */
namespace Rentetor.ValleLia.TacticMap
{
    public enum ESpecialActionType
    {
        None,
        Attack,
        TargetCharacter,
        TargetVehicle,
        ChainedAttacks,
        TargetInteractible,
        CharacterAndNode,
        Players
    }
}
