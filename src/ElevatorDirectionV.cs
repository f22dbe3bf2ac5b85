namespace SyobonAction4
{
    /// <summary>
    /// The sign of an elevator's vertical step.
    /// </summary>
    public enum ElevatorDirectionV
    {
        None = 0,
        Up = -1,
        Down = 1,
    }
}
