using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyobonAction4.Tests
{
    /// <summary>
    /// Drives a PlatformerGame frame by frame, holding keys as a player would.
    /// </summary>
    static class GameHarness
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        public static PlatformerGame Start(params string[] args)
        {
            Hold();
            // The last game's undisposed sound buffers are finalized now, before this game's
            // OpenAL context hands out their buffer names again.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            Directory.CreateDirectory(LevelFolder);
            PlatformerGame game = new PlatformerGame();
            game.Arguments = args;
            game.RunOneFrame();
            return game;
        }

        /// <summary>
        /// The shared level folder that Program.cs creates.
        /// </summary>
        public static string LevelFolder
        {
            get { return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Syobon Action 4\\Levels"); }
        }

        /// <summary>
        /// Sets the keys Keyboard.GetState reports until the next call.
        /// </summary>
        public static void Hold(params Keys[] keys)
        {
            typeof(Keyboard).GetMethod("SetKeys", Any).Invoke(null, new object[] { new List<Keys>(keys) });
        }

        public static void Frames(PlatformerGame game, int count)
        {
            for (int i = 0; i < count; i++)
                game.RunOneFrame();
        }

        /// <summary>
        /// Presses and releases a key, one frame each.
        /// </summary>
        public static void Tap(PlatformerGame game, Keys key)
        {
            Hold(key);
            game.RunOneFrame();
            Hold();
            game.RunOneFrame();
        }

        public static T Get<T>(object obj, string field)
        {
            return (T)obj.GetType().GetField(field, Any).GetValue(obj);
        }

        public static string State(PlatformerGame game)
        {
            return Get<object>(game, "gamestate").ToString();
        }

        public static Level Level(PlatformerGame game)
        {
            return Get<Level>(game, "level");
        }
    }
}
