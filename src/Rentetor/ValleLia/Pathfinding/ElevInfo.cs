namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// One walkable level found in a cell: the elevation its node gets, the height of the
    /// structure there, and whether its node starts deactivated.
    /// </summary>
    public struct ElevInfo
    {
        public int elevation;
        public int height;
        public bool excludeNav;
    }
}
