namespace SyobonAction4
{
    /// <summary>
    /// The side of a tile the player must touch for its event to run.
    /// </summary>
    public enum ActivationArea
    {
        Left,
        Right,
        Top,
        Bottom,
        Always,
        KeyDownPressed,
    }
}
