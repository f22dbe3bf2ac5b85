using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Syobon_NetLib
{
    /// <summary>
    /// Helpers for the line protocol.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Reads one line (up to '\n', without "\r\n") byte by byte, so nothing after it is lost.
        /// Not blocking: returns "" after a short sleep when no data has arrived; once a line has
        /// begun it waits for its end. Blocking: waits for a line. Returns null when the
        /// connection closed before the first byte of a line.
        /// </summary>
        public static string ReadStream(NetworkStream stream, bool blocking)
        {
            if (!blocking && !stream.DataAvailable)
            {
                Thread.Sleep(5);
                return "";
            }

            List<byte> line = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b == -1)
                {
                    if (line.Count == 0)
                        return null;
                    break;
                }
                if (b == '\n')
                    break;
                if (b != '\r')
                    line.Add((byte)b);
            }

            return Encoding.UTF8.GetString(line.ToArray());
        }
    }
}
