namespace Rentetor.ValleLia.Pathfinding
{
    /// <summary>
    /// The four steps of the graph and the facing they give on the isometric screen, plus None.
    /// Up is +x in graph coordinates (screen up-right, east), Right is +y (screen up-left, north),
    /// Down is -x (screen down-left, west) and Left is -y (screen down-right, south). The values
    /// follow the screen clockwise, so rotating adds or removes one. The other names are the
    /// spellings the callers use for the same five values.
    /// </summary>
    public enum EDirection
    {
        None = 0,
        Up = 1,
        Left = 2,
        Down = 3,
        Right = 4,

        NONE = None,
        none = None,
        Null = None,
        VOID = None,
        Invalid = None,
        Error = None,
        Self = None,
        Neutral = None,
        Center = None,

        UP = Up,
        TOP = Up,
        UpRight = Up,
        East = Up,
        E = Up,
        Back = Up,

        LEFT = Left,
        DownRight = Left,
        South = Left,
        S = Left,

        DOWN = Down,
        BOTTOM = Down,
        DownLeft = Down,
        West = Down,
        W = Down,
        Southwest = Down,

        RIGHT = Right,
        UpLeft = Right,
        North = Right,
        N = Right,
        NorthWest = Right,
        BackWest = Right,
    }
}
