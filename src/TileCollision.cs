namespace SyobonAction4
{
    /// <summary>
    /// How a tile reacts to the player and enemies; Player.HandleCollisions gives each its
    /// behaviour.
    /// </summary>
    public enum TileCollision
    {
        Passable = 0,
        Impassable,
        Platform,
        Hidden,
        Destructible,
        Evading,
        Unstable,
    }
}
