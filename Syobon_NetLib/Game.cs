namespace Syobon_NetLib
{
    /// <summary>
    /// A race on a server that the client joins.
    /// </summary>
    public class Game
    {
        /// <summary>
        /// Host name or address of the race server.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// TCP port of the race server.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Token sent with CONNECTION_REQUEST; the server rejects other tokens.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Level played in this race.
        /// </summary>
        public string Level { get; set; }

        /// <summary>
        /// True while the race runs.
        /// </summary>
        public bool isRunning { get; set; }
    }
}
