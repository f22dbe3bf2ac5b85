namespace SyobonAction4
{
    /// <summary>
    /// The sign of a horizontal step: enemies multiply positions by it and turn by negating it.
    /// </summary>
    public enum FaceDirection
    {
        Left = -1,
        Right = 1,
    }
}
