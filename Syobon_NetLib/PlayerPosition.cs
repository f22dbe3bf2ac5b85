namespace Syobon_NetLib
{
    /// <summary>
    /// Last known position of one player, as sent in a POSITIONS line.
    /// </summary>
    public class PlayerPosition
    {
        /// <summary>
        /// Player ID from CONNECTION_REQUEST.
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// Name drawn above the player.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Horizontal position in level pixels.
        /// </summary>
        public double PosX { get; set; }

        /// <summary>
        /// Vertical position in level pixels.
        /// </summary>
        public double PosY { get; set; }
    }
}
