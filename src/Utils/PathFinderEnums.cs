namespace Utils
{
    /// <summary>
    /// The eight neighbours of a block as BlockUtil.GetDirection reads them; Error for any other
    /// pair of blocks.
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Left,
        Right,
        UpLeft,
        UpRight,
        DownLeft,
        DownRight,
        Error
    }

    public enum HeuristicFunctionType
    {
        Manhattan,
        Euclidian,
        Diagonal
    }
}
