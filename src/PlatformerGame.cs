/*
 * Runs the whole game as a state machine over gameState: the menus, single-player play and
 * multiplayer play. Each frame, Update dispatches on gamestate and calls HandleInput first.
 * HandleInput polls every device into shared fields and acts only on the frame a press begins,
 * tracked by wasContinuePressed. Update then advances the active menu or Level, and Draw renders
 * the matching screen with the HUD on top. Levels come either from a name through LoadContentLevel
 * or from a file path through LoadLevel; portals push the current Level and its name onto two
 * stacks so a return can restore them, and a checkpoint file in the user's application data folder
 * backs F5, F6 and checkpoint respawns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using System;
using System.IO;
using System.Collections.Generic;
using SimpleParticleEngine;
using Syobon_NetLib;

namespace SyobonAction4
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class PlatformerGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Campaign order: LoadNextLevel steps through these names by currLevel, and the level menu
        /// lists them before any files it finds on disk.
        /// </summary>
        public static string[] levelList = new[] { "firstImpression", "Stage2", "Stage3", "Stage4", "Stage5" };
        /// <summary>
        /// Shared generator behind GetRandomColor; it is static, so every instance and caller draws
        /// from one sequence.
        /// </summary>
        public static Random randomize = new Random();
        private const int numberOfLevels = 1;

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Optional command line. Element 0 is a level file path; while it is non-empty,
        /// LoadContentLevel loads that file whatever name it is given. It is nulled when play
        /// returns to the main menu so that name-based loading works again. It must be assigned,
        /// even if empty, before LoadContent reads its Length.
        /// </summary>
        public string[] Arguments;

        private SpriteFont hudFont;
        public static SpriteFont infoFont;

        private Texture2D winOverlay;
        private Texture2D loseOverlay;
        private Texture2D diedOverlay;

        private Menu main_Menu;
        private DownloadMenu download_Menu;
        /// <summary>
        /// Name or path of the level being played. Null or empty means campaign mode, where
        /// LoadNextLevel advances through levelList; any other value makes restarts reload this
        /// level and makes reaching the exit return to the main menu.
        /// </summary>
        private String level_loaded;
        /// <summary>
        /// debug carries the player's debug toggle into each level built by LoadContentLevel,
        /// because every load creates a new Level with its own DEBUG_MODE.
        /// </summary>
        private bool debug, wasPorted = false;

        private enum gameState
        {
            game,
            game_mp,
            mp_menu,
            menu,
            main_menu,
            level_menu,
            pause_menu,
            download_menu,
            settings_menu,
        }
        /// <summary>
        /// Starts on the main menu, which is why LoadContent opens that menu when no level argument
        /// is given.
        /// </summary>
        private gameState gamestate = gameState.main_menu;
        /// <summary>
        /// Index into levelList of the campaign level in play; -1 makes the first LoadNextLevel
        /// land on index 0.
        /// </summary>
        private int currLevel = -1;
        private Level level;

        /// <summary>
        /// Previous frame's "pressed" result, shared by every screen so an action fires once per
        /// press. Because it is shared, a key still held after a screen switch does not fire again
        /// on the new screen.
        /// </summary>
        private bool wasContinuePressed = false;
        /// <summary>
        /// Once the level timer falls to this value or below, DrawHud makes the time readout blink.
        /// </summary>
        private static readonly TimeSpan WarningTime = TimeSpan.FromSeconds(30);

        public GamePadState gamePadState, gamePad2State;
        public KeyboardState keyboardState;
        TouchCollection touchState;
        AccelerometerState accelerometerState;

        //--------------------Particles--------------------
        private SimpleParticleEngine.ParticleEngine partEngine;
        //--------------------Background--------------------
        private Texture2D background;
        /// <summary>
        /// Stretches the menu background over the full viewport as measured in LoadContent.
        /// </summary>
        private Rectangle background_frame;
        //--------------------Settings Menu--------------------
        private Texture2D settings = null;
        /// <summary>
        /// Stays null until Controller or Keyboard is chosen in the settings menu; Draw shows no
        /// picture while it is null.
        /// </summary>
        private Rectangle settings_frame;

        //--------------------Portals--------------------
        Stack<Level> port_stack = new Stack<Level>();
        /// <summary>
        /// The two stacks move in step. Each portal entry pushes the parent Level and its name
        /// together, and each return pops one of each, so the name on top matches the level on top.
        /// </summary>
        Stack<string> port_lvlname_stack = new Stack<string>();

        //--------------------Game state--------------------
        private int levelIndex = -1;
        /// <summary>
        /// Starts at 3 and drops by one on each respawn. It can go below zero; the multiplayer
        /// deaths count is derived from it.
        /// </summary>
        public int PlayerLifes = 3;

        //--------------------Music--------------------
        Song menuSound;
        int Score = 0;

        /// <summary>
        /// Asks for a 660 by 450 back buffer. DrawHud centres messages using these preferred sizes,
        /// not the viewport.
        /// </summary>
        public PlatformerGame()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferHeight = 450;
            graphics.PreferredBackBufferWidth = 660;
            graphics.ApplyChanges();

            Content.RootDirectory = "Content"; 
            // Must run before HandleInput calls Accelerometer.GetState.
            Accelerometer.Initialize();
        }

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            Window.Title = "Syobon Action 4 - Version 0.4 Alpha-2";

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The menu song and the fonts are loaded before the state dispatch below, because
            // SwitchMainMenu plays menuSound and builds its Menu with hudFont.
            menuSound = Content.Load<Song>("Sounds/retro");

            hudFont = Content.Load<SpriteFont>("Fonts/Hud");
            infoFont = Content.Load<SpriteFont>("Fonts/Info");

            winOverlay = Content.Load<Texture2D>("Overlays/you_win");
            loseOverlay = Content.Load<Texture2D>("Overlays/you_lose");
            diedOverlay = Content.Load<Texture2D>("Overlays/you_died");

            background = Content.Load<Texture2D>("Tiles/syobon_menu");
            // Sized from the viewport as it is now; a later change of window size would not update
            // it.
            background_frame = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);

            //Late Initializations
            List<Texture2D> textures = new List<Texture2D>();
            // ContentManager caches each asset by name, so later loads of these paths through this
            // same manager return the textures already loaded here.
            textures.Add(Content.Load<Texture2D>("Sprites/Coin"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemie1/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemie2/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemie3/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemie4/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemie5/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy6/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy7/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy8/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy9/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy10/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy11/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy12/Idle"));
            textures.Add(Content.Load<Texture2D>("Sprites/Enemy13/Idle"));
            
            // A level file passed on the command line skips the menus and goes straight into play.
            // Setting level_loaded to the path puts the game in named-level mode, so reaching the
            // exit goes to the main menu instead of the next campaign level.
            if (Arguments.Length > 0 ) //Map loaded as argument
            {
                gamestate = gameState.game;
                level_loaded = Arguments[0];
                LoadLevel(Arguments[0]); 
            }
            else
            {
                // gamestate still holds its initial main_menu value at this point, so in practice
                // only SwitchMainMenu runs. That call leaves the state at main_menu, so none of
                // the later checks match.
                if (gamestate == gameState.game) LoadNextLevel();
                if (gamestate == gameState.main_menu) SwitchMainMenu();
                if (gamestate == gameState.level_menu) SwitchLevelMenu();
                if (gamestate == gameState.pause_menu) SwitchPauseMenu();
                if (gamestate == gameState.download_menu) SwitchDownloadMenu();
                if (gamestate == gameState.mp_menu) SwitchMPMenu();
                if (gamestate == gameState.settings_menu) SwitchSettingsMenu();
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {            
            // The state blocks below are separate ifs, not an else chain. If HandleInput changes
            // gamestate inside one block, a later block can also run in the same frame. For
            // example, choosing Start in the main menu lets the game block below update the new
            // level at once. There is no block for mp_menu, because the multiplayer dialog is
            // modal and holds the loop until it closes.
            if (gamestate == gameState.main_menu ||
                gamestate == gameState.level_menu ||
                gamestate == gameState.pause_menu)
            {
                HandleInput();
                main_Menu.Update(gameTime);
                base.Update(gameTime);
            }

            if (gamestate == gameState.download_menu)
            {
                HandleInput();
                download_Menu.Update(gameTime);
                base.Update(gameTime);
            }

            // The settings screen reuses main_Menu as its menu object; SwitchSettingsMenu replaces
            // its items.
            if (gamestate == gameState.settings_menu)
            {
                HandleInput();
                main_Menu.Update(gameTime);
                base.Update(gameTime);
            }

            if (gamestate == gameState.game)
            {
                HandleInput();
                level.Update(gameTime, keyboardState, gamePadState, touchState, accelerometerState, Window.CurrentOrientation);
                // The level raises PortToLevel when the player uses a portal. A non-empty
                // PortLevel names a sub-level to enter; an empty one means go back to the parent
                // level.
                if (level.PortToLevel)
                {
                    if (!string.IsNullOrWhiteSpace(level.PortLevel))
                    {
                        // The target position is read before loading, because LoadContentLevel
                        // replaces the level field with the new sub-level.
                        int x_port = level.PortLevelPosX, y_port = level.PortLevelPosY;
                        // The parent is pushed before LoadContentLevel runs, because that method
                        // skips Dispose for any level held on port_stack. This keeps the parent
                        // alive for the return trip.
                        port_stack.Push(level);
                        port_lvlname_stack.Push(level_loaded);
                        level_loaded = level.PortLevel;
                        LoadContentLevel(level.PortLevel);
                        // Portal coordinates are in tiles, and -1 means none given. If at least
                        // one is positive, the player is moved there; for example, (5, 3) puts the
                        // player at (5 × Tile.Width, 3 × Tile.Height). Otherwise the sub-level's
                        // own start is kept.
                        if (x_port > 0 || y_port > 0)
                        {
                            level.StartX = x_port;
                            level.StartY = y_port;
                            level.Player.Position = new Vector2(level.StartX * Tile.Width, level.StartY * Tile.Height);
                        }
                        wasPorted = true;
                    }
                    else if (string.IsNullOrWhiteSpace(level.PortLevel))
                    {
                        // An empty PortLevel means return to the parent level; Pop throws
                        // InvalidOperationException if no portal was entered first. The sub-level
                        // is unloaded and the parent's music plays again.
                        level.Dispose();
                        level = port_stack.Pop();
                        level.LoadSounds();
                        level_loaded = port_lvlname_stack.Pop();
                        // Clearing the portal fields stops the next Update from treating the
                        // restored parent as still porting. -1 is the "no target position" value
                        // tested above.
                        level.PortToLevel = false;
                        level.PortLevel = null;
                        level.PortLevelPosX = -1;
                        level.PortLevelPosY = -1;
                        level.Player.isKeyDownPressed = false;
                        // Marks the parent so that a later death reloads the checkpoint file saved
                        // just below, instead of restarting the level from its beginning.
                        level.LoadFromCheckpoint = true;
                        // The cast applies to the coordinate before the integer division. With a
                        // 40 by 32 pixel tile, a player at (130, 250) gives StartX 3 and StartY
                        // 250 / 32 - 1 = 6, one row above the feet.
                        level.StartX = (int)level.Player.Position.X / Tile.Width;
                        level.StartY = (int)level.Player.Position.Y / Tile.Height - 1;
                        // Writes the whole parent level, with its new start tile, to the
                        // checkpoint file that ReloadCurrentLevel and F6 read back.
                        LevelReaderWriter lvlwriter_tmp = new LevelReaderWriter(level);
                        lvlwriter_tmp.Save(
                            Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                "tmp.syobonlevel.xml"));
                    }
                }
                // Clears the rumble request after the frame's level update, so it does not stay
                // set into the next frame.
                if (level.Player.Rumble) level.Player.Rumble = false;
                base.Update(gameTime);
            }

            // Multiplayer play advances only while the session is Running, Finished or Lost. In
            // any other status, such as Won or Deaded, neither input nor the level is updated, but
            // Draw still draws the level and its overlay.
            if ((gamestate == gameState.game_mp && MPHandler.status == GameServerStatus.Running) ||
                (gamestate == gameState.game_mp && MPHandler.status == GameServerStatus.Finished) ||
                (gamestate == gameState.game_mp && MPHandler.status == GameServerStatus.Lost))
            {
                HandleInput();
                // These values are published to MPHandler before this frame's level update, so
                // they reflect the previous update.
                MPHandler.PosX = level.Player.Position.X;
                MPHandler.PosY = level.Player.Position.Y;
                // Both branches compute 3 minus the remaining lives. For example, 1 life left
                // gives 2 deaths, and -2 lives gives 5.
                if (PlayerLifes < 0)
                    MPHandler.Deaths = -PlayerLifes + 3;
                else
                    MPHandler.Deaths = 3 - PlayerLifes;
                MPHandler.Score = Level.Score;
                level.Update(gameTime, keyboardState, gamePadState, touchState, accelerometerState, Window.CurrentOrientation);
                // Multiplayer portals load the named level and push nothing, so a return portal,
                // whose target is empty, has no parent level to go back to and does nothing.
                if (level.PortToLevel && !string.IsNullOrWhiteSpace(level.PortLevel))
                {
                    level_loaded = level.PortLevel;
                    LoadContentLevel(level.PortLevel);
                }
                if (level.Player.Rumble) level.Player.Rumble = false;
                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Polls every input device into the shared state fields, then runs the block for the
        /// current gamestate. The blocks are separate ifs, so choosing Select Level in the main
        /// menu also runs the level-menu block in the same call. That block does not act again
        /// because wasContinuePressed was already set to true.
        /// </summary>
        private void HandleInput()
        {
            keyboardState = Keyboard.GetState();
            gamePadState = GamePad.GetState(PlayerIndex.One);
            gamePad2State = GamePad.GetState(PlayerIndex.Two);
            touchState = TouchPanel.GetState();
            accelerometerState = Accelerometer.GetState();

            if (gamestate == gameState.game)
            {
                GamePadButtons buttons = gamePadState.Buttons;
                // In play, Back on the first gamepad quits the program at once.
                if (buttons.Back == ButtonState.Pressed) this.Exit();

                // Only switches to the pause menu. The level object stays in place, so "Back to
                // Game" resumes exactly where play stopped.
                if (keyboardState.IsKeyDown(Keys.Escape) || gamePadState.IsButtonDown(Buttons.Start))
                    SwitchPauseMenu();
                
                // For lulz lol
                if (keyboardState.IsKeyDown(Keys.K) && level.Player.IsAlive)
                    level.Player.OnKilled();

                // This check reacts to the held button, not to a new press, so FireAction runs on
                // every frame the button or key is down.
                if (gamePadState.IsButtonDown(Buttons.RightShoulder) ||
                    gamePadState.IsButtonDown(Buttons.RightTrigger) ||
                    keyboardState.IsKeyDown(Keys.RightControl))
                {
                    level.FireAction();
                }
                if (keyboardState.IsKeyDown(Keys.F5))
                {
                    // Like the portal return, this checkpoint uses the row above the player's feet,
                    // so the restart stands on the floor instead of inside it.
                    level.StartX = (int)level.Player.Position.X / Tile.Width;
                    level.StartY = (int)level.Player.Position.Y / Tile.Height - 1;
                    // The save runs on every frame F5 is held, overwriting the same file each
                    // time.
                    LevelReaderWriter lvlwriter_tmp = new LevelReaderWriter(level);
                    lvlwriter_tmp.Save(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            "tmp.syobonlevel.xml"));
                }
                // Nothing is loaded until F5, a checkpoint or a portal return has saved the file.
                if (keyboardState.IsKeyDown(Keys.F6) &&
                    File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "tmp.syobonlevel.xml")))
                {
                    // LoadLevel rebuilds the level from the file, and this runs again on every
                    // frame F6 stays down. LoadFromCheckpoint is not set by this path.
                    LoadLevel(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            "tmp.syobonlevel.xml"));
                }
                // B counts as a continue key, so pressing B also restarts after death and advances
                // after the exit.
                bool isContinuePressed = keyboardState.IsKeyDown(Keys.Space) ||
                    keyboardState.IsKeyDown(Keys.Up) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    keyboardState.IsKeyDown(Keys.B) ||
                    gamePadState.IsButtonDown(Buttons.A) ||
                    touchState.AnyTouch();
                // B down makes isContinuePressed true, so this condition holds only on the frame
                // B's press begins. Debug mode flips once per press.
                if (keyboardState.IsKeyDown(Keys.B) && wasContinuePressed != isContinuePressed)
                {
                    level.DEBUG_MODE = !level.DEBUG_MODE;
                    // Mirrored into debug so LoadContentLevel turns debug mode back on in every
                    // level it loads next.
                    debug = level.DEBUG_MODE;
                }
                if (!wasContinuePressed && isContinuePressed)
                {
                    if (!level.Player.IsAlive)
                    {
                        // The reload happens before the lives are reduced; for example, 3 lives
                        // become 2 once the fresh level is in place.
                        ReloadCurrentLevel();
                        PlayerLifes--;
                    }

                    if (level.ReachedExit)
                    {
                        // In campaign mode the exit leads to the next name in levelList. With a
                        // named level or a command-line file, it leads back to the main menu
                        // instead.
                        if (String.IsNullOrEmpty(level_loaded))
                            LoadNextLevel();
                        else
                        {
                            // Cleared so later name-based loads stop picking up the command-line
                            // file.
                            Arguments = null;
                            SwitchMainMenu();
                        }
                    }
                }
                wasContinuePressed = isContinuePressed;
            }
            if (gamestate == gameState.game_mp)
            {
                if (gamePadState.Buttons.Back == ButtonState.Pressed) this.Exit();

                // For lulz lol
                if (keyboardState.IsKeyDown(Keys.K) && level.Player.IsAlive)
                    level.Player.OnKilled();

                bool isContinuePressed = keyboardState.IsKeyDown(Keys.Space) ||
                    keyboardState.IsKeyDown(Keys.Up) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    keyboardState.IsKeyDown(Keys.B) ||
                    gamePadState.IsButtonDown(Buttons.A) ||
                    touchState.AnyTouch();
                if (!wasContinuePressed && isContinuePressed)
                {
                    // Reaching the exit in any active status, or pressing continue once the race
                    // is Lost, ends the session and stops the handler thread.
                    if (MPHandler.status == GameServerStatus.Running || MPHandler.status == GameServerStatus.Lost || MPHandler.status == GameServerStatus.Finished)
                    {
                        if (level.ReachedExit)
                        {
                            gamestate = gameState.main_menu;
                            MPHandler.stop = true;
                        }
                    }
                    if (MPHandler.status == GameServerStatus.Lost)
                    {
                        gamestate = gameState.main_menu;
                        MPHandler.stop = true;
                    }
                    // Respawning in multiplayer happens only while the race is still Running.
                    if (!level.Player.IsAlive && MPHandler.status == GameServerStatus.Running)
                    {
                        ReloadCurrentLevel();
                        PlayerLifes--;
                    }
                    // Runs after the checks above, so when the exit is reached the status becomes
                    // Lost after the game has already been sent to the main menu.
                    if (level.ReachedExit) MPHandler.status = GameServerStatus.Lost;
                }
                wasContinuePressed = isContinuePressed;
            }

            if (gamestate == gameState.main_menu)
            {
                // Any navigation or confirm input counts as "pressed", so each press edge acts
                // once: Up, Down and Enter each act on the frame they begin.
                bool isSelectPressed = keyboardState.IsKeyDown(Keys.Up) ||
                    keyboardState.IsKeyDown(Keys.Down) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown) ||
                    gamePadState.IsButtonDown(Buttons.A);

                if (keyboardState.IsKeyDown(Keys.Up) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectPrev();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Down) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectNext();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.A))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        // Selection is matched by label text, so these cases must match the item
                        // text added in SwitchMainMenu exactly.
                        switch (main_Menu.GetSelectedName())
                        {
                            case "Start":
                                gamestate = gameState.game;
                                // Resetting currLevel to -1 and clearing level_loaded starts
                                // campaign mode at levelList[0].
                                currLevel = -1;
                                level_loaded = null;
                                LoadNextLevel();
                                break;
                            case "Tutorial":
                                gamestate = gameState.game;
                                currLevel = -1;
                                // Setting the name makes restarts reload the tutorial and makes
                                // its exit return to the main menu.
                                level_loaded = "tutorial";
                                LoadContentLevel("tutorial");
                                break;
                            case "Multiplayer":
                                SwitchMPMenu();
                                break;
                            case "Select Level":
                                SwitchLevelMenu();
                                break;
                            case "Download Levels":
                                SwitchDownloadMenu();
                                break;
                            case "Exit":
                                this.Exit();
                                break;
                            case "Settings":
                                SwitchSettingsMenu();
                                break;
                        }
                    }
                }

                wasContinuePressed = isSelectPressed;
            }

            if (gamestate == gameState.level_menu)
            {
                bool isSelectPressed = keyboardState.IsKeyDown(Keys.Up) ||
                    keyboardState.IsKeyDown(Keys.Down) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown) ||
                    gamePadState.IsButtonDown(Buttons.A);

                if (keyboardState.IsKeyDown(Keys.Up) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectPrev();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Down) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectNext();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.A))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        switch (main_Menu.GetSelectedName())
                        {
                            case "Back":
                                {
                                    SwitchMainMenu();
                                    break;
                                }
                            default:
                                {
                                    // Any item other than Back is a level name. LoadContentLevel
                                    // looks it up in the levels folder first and the bundled
                                    // content second, and switches gamestate to game.
                                    level_loaded = main_Menu.GetSelectedName();
                                    LoadContentLevel(main_Menu.GetSelectedName());
                                    break;
                                }
                        }
                    }
                }
                wasContinuePressed = isSelectPressed;
            }

            if (gamestate == gameState.download_menu)
            {
                // Gamepad B is part of the pressed state here because it backs out of this menu.
                bool isSelectPressed = keyboardState.IsKeyDown(Keys.Up) ||
                    keyboardState.IsKeyDown(Keys.Down) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.B) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown) ||
                    gamePadState.IsButtonDown(Buttons.A);

                if (keyboardState.IsKeyDown(Keys.Up) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        download_Menu.SelectPrev();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Down) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        download_Menu.SelectNext();
                    }
                }
                // Backing out reacts to the held key, not to a new press, and it returns to the
                // main menu without waiting for release.
                if (keyboardState.IsKeyDown(Keys.Escape) ||
                    gamePadState.IsButtonDown(Buttons.B))
                {
                    SwitchMainMenu();
                }
                // Only keyboard Enter starts a download. Gamepad A counts toward the pressed state
                // but triggers nothing on this screen.
                if (keyboardState.IsKeyDown(Keys.Enter) && !wasContinuePressed)
                {
                    if (isSelectPressed)
                    {
                        Download selDownload = download_Menu.GetSelectedDownload();
                        DownloadManager.DownloadLevel(selDownload);
                    }
                }

                wasContinuePressed = isSelectPressed;
            }

            if (gamestate == gameState.pause_menu)
            {
                bool isSelectPressed = keyboardState.IsKeyDown(Keys.Up) ||
                    keyboardState.IsKeyDown(Keys.Down) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown) ||
                    gamePadState.IsButtonDown(Buttons.A);

                if (keyboardState.IsKeyDown(Keys.Up) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickUp))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectPrev();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Down) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickDown))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectNext();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.A))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        switch (main_Menu.GetSelectedName())
                        {
                            case "Back to Game":
                                {
                                    // The level was never cleared while paused, so setting the
                                    // state is enough to resume play.
                                    gamestate = gameState.game;
                                    break;
                                }
                            case "Exit":
                                {
                                    // Stops the level's music and drops the named level and
                                    // command-line file, so the next Start begins a fresh
                                    // campaign. SwitchMainMenu then starts the menu song.
                                    MediaPlayer.Stop();
                                    level_loaded = null;
                                    Arguments = null;
                                    SwitchMainMenu();
                                    break;
                                }
                        }
                    }
                }
                wasContinuePressed = isSelectPressed;
            }

            if (gamestate == gameState.settings_menu)
            {
                // Left and Right move the selection because the settings items are laid out in one
                // row.
                bool isSelectPressed = keyboardState.IsKeyDown(Keys.Left) ||
                    keyboardState.IsKeyDown(Keys.Right) ||
                    keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickLeft) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickRight) ||
                    gamePadState.IsButtonDown(Buttons.A);

                if (keyboardState.IsKeyDown(Keys.Left) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickLeft))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectPrev();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Right) ||
                    gamePadState.IsButtonDown(Buttons.LeftThumbstickRight))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        main_Menu.SelectNext();
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Enter) ||
                    gamePadState.IsButtonDown(Buttons.A))
                {
                    if (!wasContinuePressed && isSelectPressed)
                    {
                        switch (main_Menu.GetSelectedName())
                        {
                            case "Back":
                                {
                                    SwitchMainMenu();
                                    break;
                                }
                            case "Controller":
                                {
                                    settings = Content.Load<Texture2D>("Sprites/Xbox");
                                    // The picture is drawn 50 pixels smaller than its size, from
                                    // (20, 20); for example, a 700 by 500 image is shown as a 650
                                    // by 450 rectangle.
                                    settings_frame = new Rectangle(20, 20, settings.Width - 50, settings.Height - 50);
                                    break;
                                }
                            case "Keyboard":
                                {
                                    settings = Content.Load<Texture2D>("Sprites/Keyboard");
                                    settings_frame = new Rectangle(20, 20, settings.Width - 50, settings.Height - 50);
                                    break;
                                }
                        }
                    }
                }
                wasContinuePressed = isSelectPressed;
            }
        }

        /// <summary>
        /// In campaign mode the index wraps around: with the five names in levelList, index 4 moves
        /// to 0. In named mode the same level is loaded again, which is how ReloadCurrentLevel
        /// restarts it.
        /// </summary>
        private void LoadNextLevel()
        {
            if (String.IsNullOrEmpty(level_loaded))
            {
                currLevel = (currLevel + 1) % levelList.Length;
                LoadContentLevel(levelList[currLevel]);
            }
            else
                LoadContentLevel(level_loaded);
        }

        /// <summary>
        /// Loads a level from a file path rather than a level name. The previous level is disposed
        /// first, and gamestate becomes game unless a multiplayer session is in progress.
        /// </summary>
        private void LoadLevel(string lvl)
        {
            // Unloads the content for current level
            if (gamestate != gameState.game_mp) gamestate = gameState.game;
            if (level != null) level.Dispose();
            level = new Level(Services, this);
            LevelReaderWriter lvlwriter = new LevelReaderWriter(level);
            // An empty path falls back to Arguments[0]. Any other path is opened directly, and
            // File.OpenRead throws if the file does not exist.
            if (string.IsNullOrEmpty(lvl) && Arguments.Length > 0)
                lvlwriter.Load(Arguments[0]);
            else
            {
                using (Stream stream = File.OpenRead(lvl))
                {
                    lvlwriter.Load(stream);
                }
            }
            level.UpdateTextures(spriteBatch);
        }

        /// <summary>
        /// Builds a new Level from a level name. The command-line file wins when present. Otherwise
        /// the name is looked up in the shared Levels folder under common application data, and if
        /// no file is there, in the game's Content/Levels folder. For example, "Stage2" tries
        /// Levels\Stage2.syobonlevel.xml there first.
        /// </summary>
        private void LoadContentLevel(string lvl)
        {
            // Unloads the content for current level
            if (gamestate != gameState.game_mp) gamestate = gameState.game;
            // A level on port_stack is a parent waiting for a portal return, so it must stay
            // alive; any other previous level is disposed.
            if (level != null && !port_stack.Contains(level)) level.Dispose();
            level = new Level(Services, this);
            LevelReaderWriter lvlwriter = new LevelReaderWriter(level);
            if (Arguments != null && Arguments.Length > 0)
                lvlwriter.Load(Arguments[0]);
            else
            {
                String file_location = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syobon Action 4\\Levels", string.Format("{0}.syobonlevel.xml", lvl));
                if (File.Exists(file_location))
                {
                    using (Stream fileStream = File.OpenRead(file_location))
                        lvlwriter.Load(fileStream);
                }
                else
                {
                    using (Stream fileStream = TitleContainer.OpenStream(string.Format("Content/Levels/{0}.syobonlevel.xml", lvl)))
                        lvlwriter.Load(fileStream);
                }
            }

            level.UpdateTextures(spriteBatch);
            // Reapplies the debug toggle, because the new Level starts with its own default
            // DEBUG_MODE.
            if (debug) level.DEBUG_MODE = true;
        }

        private void ReloadCurrentLevel()
        {
            // Checkpoint respawns reload the saved file. LoadLevel builds a new Level, so the flag
            // is set again to keep later deaths respawning from the checkpoint.
            if (level.LoadFromCheckpoint )
            {
                LoadLevel(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                            "tmp.syobonlevel.xml"));
                level.LoadFromCheckpoint = true;
            }
            else
            {
                // Steps the index back so that the increment in LoadNextLevel lands on the same
                // level; for example, currLevel 2 becomes 1 here and 2 again there. In named mode
                // the index is not used.
                currLevel--;
                levelIndex--;
                LoadNextLevel();
                level.LoadFromCheckpoint = false;
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Each state draws its own screen. The mp_menu state has no branch, because the modal
            // dialog holds the loop while it is open.
            IsMouseVisible = false;
            if (gamestate == gameState.main_menu ||
                gamestate == gameState.level_menu ||
                gamestate == gameState.pause_menu)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(background, background_frame, Color.White);
                spriteBatch.End();
                main_Menu.Draw(spriteBatch, true);
                base.Draw(gameTime);
            }

            if (gamestate == gameState.download_menu)
            {
                graphics.GraphicsDevice.Clear(Color.Black);
                download_Menu.Draw(spriteBatch, gameTime, true);
                base.Draw(gameTime);
            }

            if (gamestate == gameState.settings_menu)
            {
                if (settings != null)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(settings, settings_frame, Color.White);
                    spriteBatch.End();
                }
                main_Menu.Draw(spriteBatch, true);
                base.Draw(gameTime);
            }

            // Play is drawn with the HUD last, so its text and overlays sit on top of the level.
            if (gamestate == gameState.game || gamestate == gameState.game_mp)
            {
                graphics.GraphicsDevice.Clear(Color.CornflowerBlue);


                level.Draw(gameTime, spriteBatch);
                DrawHud(gameTime);
                base.Draw(gameTime);
            }
        }

        /// <summary>
        /// A 1 by 1 white pixel, created on first use. Drawing it with a tint gives a solid
        /// rectangle of any colour.
        /// </summary>
        public Texture2D WhiteTexture { get; set; }

        public void SetWhiteTexture(SpriteBatch spriteBatch)
        {
            if (WhiteTexture == null)
            {
                WhiteTexture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                WhiteTexture.SetData(new[] { Color.White });
            }
        }

        /// <summary>
        /// Draws a 1-pixel outline and issues only Draw calls, so the caller must already have
        /// begun spriteBatch. Right and Bottom lie one past the rectangle, so (10, 10, 5, 4)
        /// outlines x 10 to 15 and y 10 to 14. The right edge's extra pixel of height closes the
        /// bottom-right corner.
        /// </summary>
        public void DrawRectangle(Rectangle rectangle, Color color, SpriteBatch spriteBatch)
        {
            SetWhiteTexture(spriteBatch); // so that we can draw whatever color we want on top of it
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, 1), color);	// top
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Bottom, rectangle.Width, 1), color);	// bottom
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Left, rectangle.Top, 1, rectangle.Height), color);		// left
            spriteBatch.Draw(WhiteTexture, new Rectangle(rectangle.Right, rectangle.Top, 1, rectangle.Height + 1), color);	// right    		
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so each channel falls between 0 and 254.
        /// </summary>
        public static Color GetRandomColor()
        {
            byte r = (byte)randomize.Next(0, 255);
            byte g = (byte)randomize.Next(0, 255);
            byte b = (byte)randomize.Next(0, 255);

            return new Color(r, g, b);
        }

        /// <summary>
        /// All HUD text and overlays are drawn inside one Begin/End pair, positioned from the
        /// viewport's title-safe area. The status overlays are assigned in order and the last one
        /// set wins: death beats reaching the exit, which beats the multiplayer results.
        /// </summary>
        private void DrawHud(GameTime gameTime)
        {
            spriteBatch.Begin();
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 hudLocation = new Vector2(titleSafeArea.X, titleSafeArea.Y);
            Vector2 center = new Vector2(titleSafeArea.X + titleSafeArea.Width / 2.0f, 
                                        titleSafeArea.Y + titleSafeArea.Height / 2.0f);
            // Draw time remaining.Uses modulo division to cause blinking
            // when the player is running out of time.
            if (level.UsingTimeRemaining)
            {
                string timeString = "TIME: " + level.TimeRemaining.Minutes.ToString("00") + ":" + level.TimeRemaining.Seconds.ToString("00");
                Color timeColor;
                // Above 30 seconds, or after the exit is reached, the readout is yellow. Otherwise
                // it alternates each whole second: 25.4 s truncates to odd 25 and shows red, while
                // 24.x s shows yellow.
                if (level.TimeRemaining > WarningTime ||
                    level.ReachedExit ||
                    (int)level.TimeRemaining.TotalSeconds % 2 == 0)
                {
                    timeColor = Color.Yellow;
                }
                else
                {
                    timeColor = Color.Red;
                }
                DrawShadowedString(hudFont, timeString, hudLocation + new Vector2(0.0f, 50), timeColor);
            }
            
            if (!String.IsNullOrEmpty(level.Message) && level.MessageDuration > 0.0f)
            {
                // The message countdown is consumed here, during drawing, by each frame's elapsed
                // time. A 2-second message lasts about 120 frames at 60 frames per second.
                float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
                level.MessageDuration -= timeDelta;
                DrawShadowedString(hudFont, level.Message, 
                    new Vector2(graphics.PreferredBackBufferWidth / 2, graphics.PreferredBackBufferHeight / 2)
                    , Color.Yellow, true);
            }

            // Lives sit at the top, with score 20 pixels down and time 50 pixels down.
            DrawShadowedString(hudFont, "LIFES: " + PlayerLifes, hudLocation, Color.Yellow);
            DrawShadowedString(hudFont, "SCORE: " + Level.Score, hudLocation + new Vector2(0.0f, 20), Color.Yellow);

            Texture2D status = null;

            if (gamestate == gameState.game_mp && MPHandler.status == GameServerStatus.Lost)
                status = loseOverlay;

            if (gamestate == gameState.game_mp && MPHandler.status == GameServerStatus.Deaded)
                status = diedOverlay;

            if (gamestate == gameState.game_mp && MPHandler.status == GameServerStatus.Won)
                status = winOverlay;

            // Drawing has a side effect here: reaching the exit sets the shared multiplayer status
            // to Finished on every drawn frame, in single-player play as well.
            if(level.ReachedExit)
            {
                MPHandler.status = GameServerStatus.Finished;
                status = winOverlay;
            }

            if (!level.Player.IsAlive)
            {
                status = diedOverlay;
            }

            if (status != null)
            {
                // Draw status message.
                Vector2 statusSize = new Vector2(status.Width, status.Height);
                spriteBatch.Draw(status, center - statusSize / 2, Color.White);
            }
            spriteBatch.End();
            
        }

        /// <summary>
        /// A black copy of the text is drawn first, one pixel down and right, and the coloured text
        /// goes on top, giving a drop shadow. Centred mode shifts the text by half its measured
        /// size; for example, a 120 by 20 string aimed at (330, 225) is drawn from (270, 215).
        /// </summary>
        private void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color, bool centered = false)
        {
            if (!centered)
            {
                spriteBatch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black);
                spriteBatch.DrawString(font, value, position, color);
            }
            else
            {
                Vector2 pos = new Vector2(position.X - font.MeasureString(value).X / 2, position.Y - font.MeasureString(value).Y / 2);
                spriteBatch.DrawString(font, value, pos + new Vector2(1.0f, 1.0f), Color.Black);
                spriteBatch.DrawString(font, value, pos, color);
            }
        }

        #region Switch to Menus

        /// <summary>
        /// Each call restarts the menu song on repeat and builds a fresh Menu, so the highlighted
        /// item goes back to its default. Items are 50 pixels apart, and their labels must match
        /// the cases in HandleInput.
        /// </summary>
        private void SwitchMainMenu()
        {
            MediaPlayer.Play(menuSound);
            MediaPlayer.IsRepeating = true;

            gamestate = gameState.main_menu;
            main_Menu = new Menu(Color.Silver, Color.Gold, hudFont, true);
            main_Menu.AddMenuItem("Start", new Vector2(50, 50));
            main_Menu.AddMenuItem("Multiplayer", new Vector2(50, 100));
            main_Menu.AddMenuItem("Select Level", new Vector2(50, 150));
            main_Menu.AddMenuItem("Tutorial", new Vector2(50, 200));
            main_Menu.AddMenuItem("Download Levels", new Vector2(50, 250));
            main_Menu.AddMenuItem("Settings", new Vector2(50, 300));
            main_Menu.AddMenuItem("Exit", new Vector2(50, 350));
        }
        private void SwitchLevelMenu()
        {
            // Directory.GetFiles throws if the folder does not exist. A user file named like a
            // built-in level appears twice in the list, and both entries load the user file,
            // because LoadContentLevel checks this folder first.
            string[] lvl_lst = Directory.GetFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Syobon Action 4\\Levels"), "*.syobonlevel.xml");
            int pos = 100;

            gamestate = gameState.level_menu;
            main_Menu = new Menu(Color.Silver, Color.Gold, hudFont, true);
            main_Menu.AddMenuItem("Back", new Vector2(50, 50));

            foreach (String lvl in levelList)
            {
                main_Menu.AddMenuItem(lvl, new Vector2(50, pos));
                pos += 25;
            }
            foreach (String lvl in lvl_lst)
            {
                string lvl_name = Path.GetFileNameWithoutExtension(lvl);
                // GetFileNameWithoutExtension removes only ".xml", so the 12 characters of
                // ".syobonlevel" are cut as well: "Stage9.syobonlevel.xml" is listed as "Stage9".
                main_Menu.AddMenuItem(lvl_name.Substring(0, lvl_name.Length - (".syobonlevel").Length), new Vector2(50, pos));
                pos += 25;
            }
        }
        /// <summary>
        /// The level's music keeps playing, and the level is kept, while this menu is open.
        /// </summary>
        private void SwitchPauseMenu()
        {
            gamestate = gameState.pause_menu;
            main_Menu = new Menu(Color.Silver, Color.Gold, hudFont, true);
            main_Menu.AddMenuItem("Back to Game", new Vector2(50, 50));
            main_Menu.AddMenuItem("Exit", new Vector2(50, 100));
        }
        private void SwitchDownloadMenu()
        {
            MediaPlayer.Stop();
            gamestate = gameState.download_menu;
            download_Menu = new DownloadMenu(Color.Silver, Color.Gold, hudFont);
            // A null result from GetLevels becomes an empty container, so the menu opens with no
            // downloads listed.
            DownloadContainer tmp = DownloadManager.GetLevels() ?? new DownloadContainer();
            foreach (Download dlvl in tmp.Levels)
            {
                download_Menu.AddMenuItem(dlvl);
            }
        }

        private void SwitchMPMenu()
        {
            MediaPlayer.Stop();
            gamestate = gameState.mp_menu;
            frmMultiPlayer fmp = new frmMultiPlayer();
            // ShowDialog is modal and blocks the game loop until the form closes.
            fmp.ShowDialog();
            if(frmMultiPlayer.currentGame != null && frmMultiPlayer.currentGame.isRunning)
            {
                level_loaded = frmMultiPlayer.currentGame.Level;
                // The handler is started before the level loads. LoadContentLevel switches the
                // state from mp_menu to game, so game_mp is set afterwards and overrides it.
                MPHandler.Start();
                LoadContentLevel(level_loaded);
                gamestate = gameState.game_mp;
            } else
                gamestate = gameState.main_menu;
        }

        private void SwitchSettingsMenu()
        {
            // Clearing the picture means the settings screen opens blank until Controller or
            // Keyboard is chosen.
            settings = null;
            main_Menu = new Menu(Color.Silver, Color.Gold, hudFont, false);
            // The three items sit in one row, which matches the Left and Right navigation in
            // HandleInput.
            main_Menu.AddMenuItem("Back", new Vector2(30, 30));
            main_Menu.AddMenuItem("Controller", new Vector2(110, 30));
            main_Menu.AddMenuItem("Keyboard", new Vector2(230, 30));
            gamestate = gameState.settings_menu;
        }
        #endregion
    }
}
