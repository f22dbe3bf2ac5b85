using System;
using System.IO;
namespace SyobonAction4
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Starts the game with the given command line arguments.
        /// </summary>
        static void Main(string[] args)
        {
            using (PlatformerGame game = new PlatformerGame())
            {
                // This folder is shared by all users of the machine. "Levels" is nested under a
                // "Syobon Action 4" folder.
                string levelFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syobon Action 4\\Levels");
                // Does nothing if the folder already exists. It runs before the game starts, so
                // level files have a folder to go in.
                Directory.CreateDirectory(levelFolder); //create the directory if it doesn't exist
                try
                {
                    game.Arguments = args; // Sets Game Command Lines

                    game.Run(); // Runs the Game
                }
                catch (AggregateException ex)
                {
                    // Only an AggregateException is caught here. Any other exception ends the
                    // program. ReadLine keeps the console open so the trace can be read.
                    Console.WriteLine(ex.StackTrace);
                    Console.ReadLine();
                }
            }
        }
    }
}
