/*
 * Tests the level download menu against a local DownloadServer and against a port where nothing
 * listens. WebRequest.DefaultWebProxy is set to the chosen port so the game's web requests go
 * there. It is process-wide, so each test puts the previous proxy back in finally. The last test
 * covers SerializeHandler's two failure paths: a file in a directory that does not exist, and an
 * object of a type other than the one its serializer was built for.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SyobonAction4.Stubs;
using Xunit;
using static SyobonAction4.Tests.GameHarness;

namespace SyobonAction4.Tests
{
    public class DownloadTests
    {
        [Fact]
        public void DownloadLevelsListsTheServersLevelsEnterSavesOneAndSelectLevelPlaysIt()
        {
            string folder = Directory.CreateTempSubdirectory("net_dl").FullName;
            // The same race level is copied under two names, so the server lists exactly two
            // entries; the menu count asserted below relies on that.
            foreach (string name in new[] { "netDlTestA", "netDlTestB" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Levels", "net_race.xml"), Path.Combine(folder, name + ".syobonlevel.xml"));
            // This is where Enter should save the chosen level. The finally block deletes it so
            // the shared level folder is left as it was.
            string saved = Path.Combine(LevelFolder, "netDlTestB.syobonlevel.xml");
            DownloadServer server = new DownloadServer(folder, 0);
            server.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + server.Port);
            try
            {
                using (PlatformerGame game = OpenDownloadMenu())
                {
                    DownloadMenu menu = Get<DownloadMenu>(game, "download_Menu");
                    Assert.Equal(2, Get<int>(menu, "menuItemCount"));
                    // Searching by name means the test does not depend on the order of the list.
                    // Null slots in the levels array are skipped.
                    Download level = Array.Find(Get<Download[]>(menu, "levels"), d => d != null && d.Name == "netDlTestB");
                    Assert.Equal("netDlTestB.syobonlevel.xml", level.DownloadURL);
                    Assert.False(string.IsNullOrEmpty(level.Date));

                    while (menu.GetSelectedName() != "netDlTestB")
                        Tap(game, Keys.Down);
                    Tap(game, Keys.Enter);
                    Assert.Equal("Download completed!", DownloadManager.Message);
                    // The saved file must have the same text as the server's copy.
                    Assert.Equal(File.ReadAllText(Path.Combine(folder, "netDlTestB.syobonlevel.xml")), File.ReadAllText(saved));

                    // Escape leaves the download menu. Two Down presses and Enter then open the
                    // level list, which the test reads back as main_Menu.
                    Tap(game, Keys.Escape);
                    Tap(game, Keys.Down);
                    Tap(game, Keys.Down);
                    Tap(game, Keys.Enter);
                    Menu levels = Get<Menu>(game, "main_Menu");
                    // A cap of 20 Up presses keeps the loop finite if the level is missing; in
                    // that case a later assert fails instead. The width of 22 is checked because
                    // both downloaded files are copies of net_race.xml.
                    for (int i = 0; i < 20 && levels.GetSelectedName() != "netDlTestB"; i++)
                        Tap(game, Keys.Up);
                    Tap(game, Keys.Enter);
                    Assert.Equal("game", State(game));
                    Assert.Equal(22, Level(game).Width);
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                server.Stop();
                File.Delete(saved);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void WithTheServerDownTheMenuOpensEmptyOnABlackScreenWithDownloadFailedAndEscapeLeaves()
        {
            // Binding port 0 and stopping straight away gives a port that was free a moment ago
            // and now has no listener, so requests through the proxy fail to connect.
            TcpListener unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            // Cleared first so the message checked below can only come from opening this menu, not
            // from an earlier test.
            DownloadManager.Message = null;
            try
            {
                using (PlatformerGame game = OpenDownloadMenu())
                {
                    Assert.Equal("Download failed!", DownloadManager.Message);
                    Assert.Equal(0, Get<int>(Get<DownloadMenu>(game, "download_Menu"), "menuItemCount"));
                    // The main menu's background does not show through.
                    Frames(game, 2);
                    // After two frames are drawn, one back-buffer pixel at 600,20 is read back. If
                    // it is black, the download menu covered the screen.
                    Color[] pixel = new Color[1];
                    game.GraphicsDevice.GetBackBufferData(new Rectangle(600, 20, 1, 1), pixel, 0, 1);
                    Assert.Equal(Color.Black, pixel[0]);

                    // Up stays in the empty menu; Enter then fails as a download.
                    DownloadManager.Message = null;
                    Tap(game, Keys.Up);
                    Tap(game, Keys.Enter);
                    Assert.Equal("Download failed!", DownloadManager.Message);

                    Tap(game, Keys.Escape);
                    Assert.Equal("main_menu", State(game));
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void SavingAnObjectThatCannotBeWrittenThrowsAndClosesTheFile()
        {
            // The handler's serializer is a static field, so the test sets it to one for
            // DownloadContainer before each SerializeObject call.
            SerializeHandler.serializer = new XmlSerializer(typeof(DownloadContainer));
            // The random directory name was never created, so opening the file under it throws
            // DirectoryNotFoundException.
            string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "index.xml");
            Assert.Throws<DirectoryNotFoundException>(() => SerializeHandler.SerializeObject(new DownloadContainer(), missing));
            string file = Path.GetTempFileName();
            try
            {
                // Passing a Download to a serializer built for DownloadContainer makes
                // XmlSerializer throw InvalidOperationException. Afterwards the handler's stream
                // must be closed, which CanWrite returning false shows.
                Assert.Throws<InvalidOperationException>(() => SerializeHandler.SerializeObject(new Download(), file));
                Assert.False(SerializeHandler.stream.CanWrite);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// Starts the game on the default screen and moves down four entries to reach Download
        /// levels. It asserts the state so each caller starts inside the menu.
        /// </summary>
        private static PlatformerGame OpenDownloadMenu()
        {
            PlatformerGame game = Start();
            for (int i = 0; i < 4; i++)
                Tap(game, Keys.Down);
            Tap(game, Keys.Enter);
            Assert.Equal("download_menu", State(game));
            return game;
        }
    }
}
