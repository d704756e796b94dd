namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// Where a path stands: computed and shown, being walked, or walked to its end.
    /// </summary>
    public enum EPathState
    {
        Preview,
        Moving,
        Reached,
    }
}
