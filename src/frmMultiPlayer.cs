using System;
using Syobon_NetLib;

namespace SyobonAction4
{
    /// <summary>
    /// The join dialog for a multiplayer race. Windows Forms cannot load in the game's process
    /// here, so ShowDialog asks on the console the game was started from, blocking as a modal
    /// dialog does. An empty answer where no default is shown, an unreadable number, or no
    /// console leaves currentGame null, and the game returns to the main menu.
    /// </summary>
    public class frmMultiPlayer
    {
        public static Game currentGame;
        public static int ID;

        public void ShowDialog()
        {
            currentGame = null;
            string server = Ask("Server", "localhost");
            string port = Ask("Port", "4711");
            string token = Ask("Token", null);
            string level = Ask("Level", PlatformerGame.levelList[0]);
            string id = Ask("Player ID", null);
            int portNumber, idNumber;
            if (server == null || token == null || level == null ||
                !int.TryParse(port, out portNumber) || !int.TryParse(id, out idNumber))
            {
                Console.WriteLine("Multiplayer cancelled.");
                return;
            }
            ID = idNumber;
            currentGame = new Game { Server = server, Port = portNumber, Token = token, Level = level, isRunning = true };
        }

        /// <summary>
        /// Returns the answer, the default for an empty one, or null when there is none.
        /// </summary>
        private static string Ask(string question, string defaultAnswer)
        {
            Console.Write(defaultAnswer == null ? question + ": " : question + " [" + defaultAnswer + "]: ");
            string answer = Console.ReadLine();
            if (answer == null)
                return null;
            answer = answer.Trim();
            return answer.Length > 0 ? answer : defaultAnswer;
        }
    }
}
