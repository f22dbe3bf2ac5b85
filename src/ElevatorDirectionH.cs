namespace SyobonAction4
{
    /// <summary>
    /// The sign of an elevator's horizontal step; None makes it travel vertically.
    /// </summary>
    public enum ElevatorDirectionH
    {
        None = 0,
        Left = -1,
        Right = 1,
    }
}
