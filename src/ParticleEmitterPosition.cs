namespace SyobonAction4
{
    /// <summary>
    /// What a particle emitter follows; Level.Update reads the matching Object of its settings.
    /// </summary>
    public enum ParticleEmitterPosition
    {
        Tile,
        Player,
        Vector2D,
        Gem,
        Enemy,
    }
}
