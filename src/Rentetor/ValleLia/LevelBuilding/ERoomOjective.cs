namespace Rentetor.ValleLia.LevelBuilding
{
    /// <summary>
    /// What completes a room: its enemies dead, a unit on an exit square, every unit on the exit
    /// squares, its targets dead, or a unit at the far end of the map.
    /// </summary>
    public enum ERoomOjective
    {
        NormalCombat = 0,
        PlayerExit = 1,
        MoveToExitSquare = 2,
        ExterminateTarget = 3,
        BufferStone = 4,
    }
}
