namespace Syobon_NetLib
{
    /// <summary>
    /// State of a multiplayer race. MPHandler sets the upper-case names, the game screens read
    /// the other names; names on one line share a value.
    /// </summary>
    public enum GameServerStatus
    {
        /// <summary>
        /// No connection. Default value.
        /// </summary>
        CLOSED = 0,

        /// <summary>
        /// Connected, CONNECTION_REQUEST not sent yet.
        /// </summary>
        READY = 1,

        /// <summary>
        /// CONNECTION_REQUEST sent, waiting for GAME_STARTING.
        /// </summary>
        WAITING_FOR_START = 2,

        /// <summary>
        /// The race runs and the other players are drawn.
        /// </summary>
        RUNNING = 3,
        Running = RUNNING,
        Connected = RUNNING,

        /// <summary>
        /// The server sent GAME_END: somebody else won; also set when the connection fails.
        /// </summary>
        END = 4,
        Lost = END,

        /// <summary>
        /// This player reached the exit; MPHandler sends GAME_WON.
        /// </summary>
        WIN = 5,
        Finished = WIN,

        /// <summary>
        /// Shown as won by the game screen.
        /// </summary>
        Won = 6,

        /// <summary>
        /// Shown as dead by the game screen.
        /// </summary>
        Deaded = 7
    }
}
