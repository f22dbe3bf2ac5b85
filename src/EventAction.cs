namespace SyobonAction4
{
    /// <summary>
    /// What an event vector does when its event runs (Player.ExecuteEvent).
    /// </summary>
    public enum EventAction
    {
        Hide,
        Show,
        Destroy,
        FallDown,
        BecomeDeadly,
        BecomeFriendly,
        Explode,
        CheckPoint,
        ExecuteScript,
        ExecuteEvent,
        PortToLevel,
        PlaySound,
        PlayMusic,
        WriteText,
        PsychoMode,
        Jump,
        StopPsychoMode,
        SpawnObject,
        SpawnEnemy,
        FireParticles,
        ActivateParticles,
        DisableParticles,
        Shoot,
    }
}
