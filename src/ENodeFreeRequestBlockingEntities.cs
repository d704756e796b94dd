/*
 * Bit flags naming what can block a node request. The combined members add distinct single bits,
 * which here equals OR, and All sets every bit, so it covers any combination.
 */
namespace Rentetor.ValleLia.TacticMap
{
    [System.Flags]
    public enum ENodeFreeRequestBlockingEntities
    {
        All = ~0,
        Player = 1 << 0,
        Enemy = 1 << 1,
        Boss = 1 << 2,
        Vehicle = 1 << 3,
        Prisoner = 1 << 4,
        Miner = 1 << 5,
        Obstacle = 1 << 6,
        Hole = 1 << 7,

        AllCharacters = Player + Enemy,
        AllHumanoids = Player + Enemy + Prisoner + Miner,
        AllEnemies = Enemy + Boss,
        AllProps = Obstacle + Hole
    }
}
