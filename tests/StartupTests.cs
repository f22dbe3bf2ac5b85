/*
 * Checks the order of the main menu and the settings screen, using menu selection and reflected
 * game state.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    public class StartupTests
    {
        [Fact]
        public void GameStartsAtTheMainMenuAndItsKeysMoveTheSelection()
        {
            using (PlatformerGame game = Start())
            {
                Frames(game, 2);
                Menu menu = Get<Menu>(game, "main_Menu");
                Assert.Equal("main_menu", State(game));
                Assert.Equal("Start", menu.GetSelectedName());
                Tap(game, Keys.Down);
                // Down from "Start" gives "Multiplayer", and two Ups from there reach "Exit", so
                // the selection wraps from first to last.
                Assert.Equal("Multiplayer", menu.GetSelectedName());
                Tap(game, Keys.Up);
                Tap(game, Keys.Up);
                Assert.Equal("Exit", menu.GetSelectedName());
            }
        }

        [Fact]
        public void SettingsShowsTheControlPicturesAndBackReturns()
        {
            using (PlatformerGame game = Start())
            {
                // Five Downs from "Start" reach the settings entry.
                for (int i = 0; i < 5; i++)
                    Tap(game, Keys.Down);
                Tap(game, Keys.Enter);
                Assert.Equal("settings_menu", State(game));
                Tap(game, Keys.Right);
                Tap(game, Keys.Enter);
                // Right then Enter opens the control pictures, whose frame is 350 pixels wide;
                // Left then Enter goes back.
                Assert.Equal(350, Get<Microsoft.Xna.Framework.Rectangle>(game, "settings_frame").Width);
                Tap(game, Keys.Left);
                Tap(game, Keys.Enter);
                Assert.Equal("main_menu", State(game));
            }
        }
    }
}
