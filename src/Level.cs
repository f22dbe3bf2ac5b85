/*
 * Holds one playable level, a tile grid with the player, gems, enemies, rotating hazards, scripts,
 * projectiles and particle effects on it, and drives them each frame. A level is built either by
 * parsing a text grid in LoadTiles, or by the empty constructor followed by loadContentManager and
 * UpdateTextures(SpriteBatch), which places the player, exit, gems and enemies from stored tile
 * coordinates and loads textures and sounds. Update positions particle emitters and then runs one
 * of three things: normal play, a physics-only freeze, or the exit countdown that turns time into
 * score. Draw renders background layers, scrolls the camera and draws the world through its
 * translation.
 */
namespace SyobonAction4
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Input.Touch;
    using Microsoft.Xna.Framework.Media;
    using SimpleParticleEngine;
    using Syobon_NetLib;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using AdvancedParticleEngine;

    /// <summary>
    /// A grid of tiles together with the player, gems, enemies and particle effects of one level.
    /// </summary>
    [ContentSerializerRuntimeType("MyGame.Cat, MyGame")]
    public class Level : IDisposable 
    {
        #region Declare
        // The number of points to collect per second.
        private const int PointsPerSecond = 5;

        /// <summary>
        /// Browsable(false) keeps this member out of a property grid, as it does for every other
        /// member marked the same way here.
        /// </summary>
        [Browsable(false)]
        public bool PortToLevel;

        [Browsable(false)]
        public string PortLevel;

        #region Messages, particle systems and debugging
        /// <summary>
        /// Message and MessageDuration are written only by WriteText in this class; the duration is
        /// stored as given and nothing here counts it down.
        /// </summary>
        public string Message;
        public float MessageDuration;

        /// <summary>
        /// One engine per ParticleSettings entry, built by LoadParticles; Update finds each
        /// engine's settings again by matching Name, so names should be unique.
        /// </summary>
        public List<ParticleEngine> ParticleEngines;

        /// <summary>
        /// Explosions and Smoke are filled in pairs by LoadParticles, one of each per Explosion
        /// setting, and both members of a pair carry the same Name.
        /// </summary>
        public List<ExplosionParticleSystem> Explosions;

        public List<ExplosionSmokeParticleSystem> Smoke;

        public List<SmokePlumeParticleSystem> SmokePlumes;

        private PlatformerGame game;

        private bool debug_mode;
        #endregion

        /// <summary>
        /// Names of collected gems, in collection order; gems with a null or blank name are not
        /// recorded, and equal names are added again.
        /// </summary>
        public List<string> CollectedItems;

        /// <summary>
        /// When true, Draw clears the screen to a new colour from PlatformerGame.GetRandomColor
        /// every frame before drawing the layers.
        /// </summary>
        public bool PsychoMode;

        public bool LoadFromCheckpoint;

        /// <summary>
        /// Gets the player group/class controlled via the keyboard.
        /// </summary>
        private Player player;

        [Browsable(false)]
        public int PortLevelPosX = -1;

        [Browsable(false)]
        public int PortLevelPosY = -1;


        /// <summary>
        /// Layer for storing entities, such as: Gems, Enemies, etc.
        /// </summary>
        public int EntityLayer = 2;

        /// <summary>
        /// Filled by LoadGemTile or by deserialization; UpdateGems removes a gem from this list as
        /// soon as it is collected.
        /// </summary>
        public List<Gem> gems = new List<Gem>();

        /// <summary>
        /// Enemies are removed when their Life drops to zero or below, by UpdateEnemies after its
        /// loop or by UpdateProjectiles straight away.
        /// </summary>
        public List<Enemy> enemies = new List<Enemy>();

        /// <summary>
        /// Each frame of normal play, the first node whose CheckCollision reports the player kills
        /// the player.
        /// </summary>
        public List<RotationNode> RotatingNodes = new List<RotationNode>();

        /// <summary>
        /// Scripts are updated only during normal play, not while the player is dead, the clock is
        /// out or the exit has been reached.
        /// </summary>
        public List<ScriptClass> Scripts = new List<ScriptClass>();

        /// <summary>
        /// Gets the start point on this level.
        /// </summary>
        private Vector2 start;

        /// <summary>
        /// Gets the exit location of this level type.
        /// </summary>
        private Point exit = InvalidPosition;
        /// <summary>
        /// A static field is initialised before any instance initialiser runs, so exit above really
        /// starts at (-1, -1); LoadTiles compares against this value to detect a missing exit.
        /// </summary>
        private static Point InvalidPosition = new Point(-1, -1);

        /// <summary>
        /// The camera's relative location on the background/foreground.
        /// </summary>
        private float cameraPosition_X, cameraPosition_Y;

        /// <summary>
        /// The player's score.
        /// </summary>
        private static int score;
        /// <summary>
        /// The backing field is static, so every Level instance shares one score and it carries
        /// over from level to level; it only changes through gems, the exit countdown and
        /// FireAction.
        /// </summary>
        [Browsable(false)]
        public static int Score
        {
            get { return score; }
        }

        // Level game state.
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private Random random = new Random(354668); // Arbitrary, but constant seed

        /// <summary>
        /// Set only by OnExitReached and never cleared here; once true, Update stops normal play
        /// and runs the time-to-score countdown instead.
        /// </summary>
        private bool reachedExit;

        /// <summary>
        /// Stores the time remaining to gather all collectable points on each level.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private TimeSpan timeRemaining;

        /// <summary>
        /// Gets or sets the tiles that make up the level.
        /// </summary>
        [XmlIgnore]
        public Tile[,] tiles { get; set; }

        /// <summary>
        /// Gets the level content manager for content that gets unloaded after
        /// the level has been exited.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private ContentManager content ;

        /// <summary>
        /// Gets the sound to play once the players reach the exit.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private SoundEffect exitReachedSound;

        /// <summary>
        /// Gets the background sound
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        Song levelSound;

        /// <summary>
        /// External code allocation for creation of the console window (for debugging when necessary)
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr GetStdHandle(int nStdHandle);
        /// <summary>
        /// AllocConsole and FreeConsole are Win32 calls that attach and detach a console window for
        /// the process; the DEBUG_MODE setter uses them.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "AllocConsole", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
        private static extern int AllocConsole();

        /// <summary>
        /// External code allocation for releasing the console window
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "FreeConsole")]
        private static extern bool FreeConsole();
        #endregion
        #region Properties

        /// <summary>
        /// Each entry describes one simple ParticleEngine; LoadParticles turns them into engines,
        /// and Update reads them again every frame to place the emitters.
        /// </summary>
        public List<ParticleSettings> ParticleSettings { get; set; }

        public List<AdvancedParticleSettings> AdvancedParticleSettings { get; set; }

        /// <summary>
        /// Each set calls AllocConsole or FreeConsole, even when the value is unchanged; DrawTiles
        /// reads this flag to add collision tints and hidden-block outlines.
        /// </summary>
        [Browsable(false)]
        public bool DEBUG_MODE
        {
            get { return debug_mode; }
            set
            {
                if (value)
                {
                    debug_mode = true;
                    AllocConsole();
                }
                else
                {
                    debug_mode = false;
                    FreeConsole();
                }
            }
        }


        /// <summary>
        /// Gets or sets the shooting manager.
        /// </summary>
        /// <value>The bullet manager.</value>
        public ShootingManager shootMan { get; set; }

        /// <summary>
        /// Background layers, drawn before the world in a batch without the camera transform;
        /// UpdateTextures(SpriteBatch) rebuilds every entry from its texture name and scroll rates.
        /// </summary>
        public List<Layer> Layers { get; set; }

        [Browsable(false)]
        public Player Player
        {
            get { return player; }
        }
        
        /// <summary>
        /// StartX, StartY, ExitX and ExitY are tile coordinates, read only by
        /// UpdateTextures(SpriteBatch); LoadTiles finds the start and exit from the grid characters
        /// instead.
        /// </summary>
        public int StartX { get; set; }
        
        public int StartY { get; set; }

        public int ExitX  { get; set; }

        public int ExitY { get; set; }

        [Browsable(false)]
        public bool ReachedExit
        {
            get { return reachedExit; }
        }

        /// <summary>
        /// Public setter, so callers can refill the clock; Update counts it down and clamps it at
        /// zero.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TimeSpan TimeRemaining
        {
            get { return timeRemaining; }
            set{timeRemaining = value;}
        }

        /// <summary>
        /// Only decides whether an empty clock freezes play; Update counts timeRemaining down
        /// during normal play either way.
        /// </summary>
        public bool UsingTimeRemaining { get; set; }  

        /// <summary>
        /// Gets the content manager associated with the level.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ContentManager Content
        {
            get { return content; }
        }

        /// <summary>
        /// Content paths loaded by LoadSounds; all three non-default constructors set them to the
        /// same two defaults.
        /// </summary>
        public string ExitReachedSound { get; set; }

        public string LevelSound { get; set; }

        /// <summary>
        /// Gets the width of the level.
        /// </summary>
        [XmlIgnore]
        public int Width
        {
            // The grid is indexed [x, y], so dimension 0 is the number of columns; with no grid
            // both Width and Height read 0.
            get
            {
                if (tiles != null)
                    return tiles.GetLength(0);
                else
                    return 0;
            }
        }

        /// <summary>
        /// Gets the height of the level.
        /// </summary>
        [XmlIgnore]
        public int Height
        {
            get
            {
                if (tiles != null)
                    return tiles.GetLength(1);
                else
                    return 0;
            }
        }
        #endregion
        #region Loading

        /// <summary>
        /// Constructs a new level.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider that will be used to construct a ContentManager.
        /// </param>
        /// <param name="fileStream">
        /// A stream containing the tile data.
        /// </param>
        public Level(IServiceProvider serviceProvider, Stream fileStream, int levelIndex, PlatformerGame game = null)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");
            // A null game is accepted; nothing else in the shown code reads this field.
            this.game = game;

            CollectedItems = new List<string>();

            ParticleSettings = new List<ParticleSettings>();
            ParticleEngines = new List<ParticleEngine>();
            shootMan = new ShootingManager();

            // Runs while player is still null and before Layers and the particle lists exist;
            // LoadTiles creates the player from the '1' cell and fills gems and enemies, whose
            // lists come from the field initialisers.
            LoadTiles(fileStream);

            Layers = new List<Layer>();
            AdvancedParticleSettings = new List<AdvancedParticleSettings>();
            SmokePlumes = new List<SmokePlumeParticleSystem>();
            Explosions = new List<ExplosionParticleSystem>();
            Smoke = new List<ExplosionSmokeParticleSystem>();

            LevelSound = "Sounds/field";
            ExitReachedSound = "Sounds/gameover";

            // Loads both sounds and starts the level music at once, so a level built from a stream
            // plays music as soon as it is constructed.
            LoadSounds();
        }

        /// <summary>
        /// The parameters Height and Width hide the properties of the same names, so the grid has
        /// Width columns and Height rows of null tiles.
        /// </summary>
        public Level(IServiceProvider serviceProvider, int Height, int Width, PlatformerGame game = null)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");
            this.game = game;

            tiles = new Tile[Width, Height];
            gems = new List<Gem>();
            enemies = new List<Enemy>();
            CollectedItems = new List<string>();
            ParticleSettings = new List<ParticleSettings>();
            ParticleEngines = new List<ParticleEngine>();
            Layers = new List<Layer>();
            AdvancedParticleSettings = new List<AdvancedParticleSettings>();
            SmokePlumes = new List<SmokePlumeParticleSystem>();
            Explosions = new List<ExplosionParticleSystem>();
            Smoke = new List<ExplosionSmokeParticleSystem>();
            shootMan = new ShootingManager();
            LevelSound = "Sounds/field";
            ExitReachedSound = "Sounds/gameover";
            // This player is made without a level reference; UpdateTextures(SpriteBatch) later
            // assigns player.Level.
            player = new Player();
        }

        /// <summary>
        /// Constructs a new level.
        /// </summary>
        /// <param name="serviceProvider">
        /// The service provider that will be used to construct a ContentManager.
        /// </param>
        public Level(IServiceProvider serviceProvider, PlatformerGame game = null)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");
            this.game = game;

            player = new Player(this);

            // Only this constructor starts the clock, at two minutes; the others leave
            // timeRemaining at zero.
            timeRemaining = TimeSpan.FromMinutes(2.0);

            // Width and Height here are the properties, which read 0 while tiles is still null, so
            // this allocates a 0 by 0 grid that has to be replaced before play.
            tiles = new Tile[Width, Height];
            gems = new List<Gem>();
            enemies = new List<Enemy>();
            CollectedItems = new List<string>();
            ParticleSettings = new List<ParticleSettings>();
            ParticleEngines = new List<ParticleEngine>();
            Layers = new List<Layer>();
            AdvancedParticleSettings = new List<AdvancedParticleSettings>();
            SmokePlumes = new List<SmokePlumeParticleSystem>();
            Explosions = new List<ExplosionParticleSystem>();
            Smoke = new List<ExplosionSmokeParticleSystem>();
            shootMan = new ShootingManager();
            // The defaults of the other constructors, for levels without a Sounds section.
            LevelSound = "Sounds/field";
            ExitReachedSound = "Sounds/gameover";
        }

        /// <summary>
        /// Only the grid is created: no content manager, player or particle lists, so Content-based
        /// loading needs loadContentManager first.
        /// </summary>
        public Level(int w, int h)
        {
            tiles = new Tile[w, h];

        }

        /// <summary>
        /// Constructs a level. ONLY FOR PIPE.
        /// </summary>
        public Level() { }

        /// <summary>
        /// Does nothing unless both content names are non-empty; otherwise it loads both sounds and
        /// starts the song looping.
        /// </summary>
        public void LoadSounds()
        {
            if (!string.IsNullOrEmpty(LevelSound) && !string.IsNullOrEmpty(ExitReachedSound))
            {
                levelSound = Content.Load<Song>(LevelSound);
                exitReachedSound = Content.Load<SoundEffect>(ExitReachedSound);

                // Any failure from MediaPlayer is swallowed, so the level still runs silently;
                // both sounds are already loaded by this point.
                try
                {
                    MediaPlayer.IsRepeating = true;
                    MediaPlayer.Play(levelSound);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Called from UpdateTextures(SpriteBatch); it appends to the engine lists without clearing
        /// them, so each call adds another set of systems.
        /// </summary>
        private void LoadParticles()
        {
            foreach (AdvancedParticleSettings advancedParticleSettings in this.AdvancedParticleSettings)
            {
                Texture2D texture = Content.Load<Texture2D>(advancedParticleSettings.Texture);
                // Only Smoke and Explosion settings create systems; any other ParticleType is
                // skipped after its texture has been loaded.
                switch (advancedParticleSettings.ParticleType)
                {
                    case AdvancedParticleEngine.ParticleType.Smoke:
                        SmokePlumeParticleSystem smokePlume = new SmokePlumeParticleSystem(
                            advancedParticleSettings.NumberEffects);
                        smokePlume.Name = advancedParticleSettings.Name;
                        smokePlume.IsContinous = advancedParticleSettings.IsContinous;
                        smokePlume.IsActive = advancedParticleSettings.StartsWithLevel;
                        smokePlume.Period = advancedParticleSettings.Period;
                        // A zero delay, so a continuous system can act on its first update.
                        smokePlume.TimeUntilAction = 0;
                        smokePlume.Scale = advancedParticleSettings.Scale;
                        smokePlume.texture = texture;
                        smokePlume.LoadContent();
                        smokePlume.Initialize();
                        SmokePlumes.Add(smokePlume);
                        break;
                    case AdvancedParticleEngine.ParticleType.Explosion:
                        // An Explosion setting makes a smoke system and an explosion system with
                        // the same count, name and timing, textured from the fixed Sprites/smoke
                        // and Sprites/explosion assets.
                        ExplosionSmokeParticleSystem s = new ExplosionSmokeParticleSystem(advancedParticleSettings.NumberEffects);
                        ExplosionParticleSystem ex = new ExplosionParticleSystem(advancedParticleSettings.NumberEffects);

                        s.Name = advancedParticleSettings.Name;
                        s.IsContinous = advancedParticleSettings.IsContinous;
                        s.IsActive = advancedParticleSettings.StartsWithLevel;
                        s.Period = advancedParticleSettings.Period;
                        s.TimeUntilAction = 0;
                        s.Scale = advancedParticleSettings.Scale;
                        s.texture = Content.Load<Texture2D>("Sprites/smoke");
                        s.LoadContent();
                        s.Initialize();

                        ex.Name = advancedParticleSettings.Name;
                        ex.IsContinous = advancedParticleSettings.IsContinous;
                        ex.IsActive = advancedParticleSettings.StartsWithLevel;
                        ex.Period = advancedParticleSettings.Period;
                        ex.TimeUntilAction = 0;
                        ex.Scale = advancedParticleSettings.Scale;
                        ex.texture = Content.Load<Texture2D>("Sprites/explosion");
                        ex.LoadContent();
                        ex.Initialize();

                        Explosions.Add(ex);
                        Smoke.Add(s);
                        break;
                }
            }

            // Every texture path listed in the settings is loaded, in order, into the texture list
            // of a single engine.
            foreach (ParticleSettings ps in this.ParticleSettings)
            {
                List<Texture2D> textures = new List<Texture2D>();
                foreach (String s in ps.Textures)
                {
                    textures.Add(Content.Load<Texture2D>(s));
                }

                // (400, 240) is only the starting emitter location; Update moves the emitter every
                // frame when the settings have an EmitterPosition it knows.
                ParticleEngine particleEngine = new ParticleEngine(textures, new Vector2(400, 240), ps.NumberParticles,
                    ps.IncreaseParticles, ps.TTL, ps.ChangingColor, ps.ParticleType, ps.Name);
                particleEngine.IsActive = ps.StartsWithLevel;
                ParticleEngines.Add(particleEngine);
            }
        }

        /// <summary>
        /// Iterates over every tile in the structure file and loads its
        /// appearance and behavior. This method also validates that the
        /// file is well-formed with a player start point, exit, etc.
        /// </summary>
        /// <param name="fileStream">
        /// A stream containing the tile data.
        /// </param>
        private void LoadTiles(Stream fileStream)
        {
            // Load the level and ensure all of the lines are the same length.
            int width;
            List<string> lines = new List<string>();
            using (StreamReader reader = new StreamReader(fileStream))
            {
                string line = reader.ReadLine();
                // The grid width comes from the first line alone; later lines are checked against
                // it.
                width = line.Length;
                while (line != null)
                {
                    lines.Add(line);
                    if (line.Length != width)
                        throw new Exception(String.Format("The length of line {0} is different from all preceeding lines.", lines.Count));
                    line = reader.ReadLine();
                }
            }

            // Allocate the tile grid.
            tiles = new Tile[width, lines.Count];

            // Loop over every tile position,
            for (int y = 0; y < Height; ++y)
            {
                for (int x = 0; x < Width; ++x)
                {
                    // to load each tile.
                    char tileType = lines[y][x];
                    // Loaded row by row, so tiles with side effects such as enemies and gems are
                    // added to their lists in reading order, top row first.
                    tiles[x, y] = LoadTile(tileType, x, y);
                }
            }

            // Verify that the level has a beginning and an end.
            if (Player == null)
                throw new NotSupportedException("A level must have a starting point.");
            // The start check above works only because player is null until LoadStartTile sets it;
            // the exit check works because exit keeps InvalidPosition until LoadExitTile sets it.
            if (exit == InvalidPosition)
                throw new NotSupportedException("A level must have an exit.");
        }

        /// <summary>
        /// Loads an individual tile's appearance and behavior.
        /// </summary>
        /// <param name="tileType">
        /// The character loaded from the structure file which
        /// indicates what should be loaded.
        /// </param>
        /// <param name="x">
        /// The X location of this tile in tile space.
        /// </param>
        /// <param name="y">
        /// The Y location of this tile in tile space.
        /// </param>
        /// <returns>The loaded tile.</returns>
        private Tile LoadTile(char tileType, int x, int y)
        {
            // Each character maps to one tile. Characters that place an object ('1', 'A' to 'D',
            // 'G') leave a passable tile with no texture at their cell.
            switch (tileType)
            {
                // Blank space
                case '.':
                    return new Tile(null, TileCollision.Passable);

                // Exit
                case 'X':
                    return LoadExitTile(x, y);

                // Gem
                case 'G':
                    return LoadGemTile(x, y);

                // Hidden Block
                case 'H':
                    return LoadTile("HiddenBlock", TileCollision.Hidden);

                // Floating platform
                case '-':
                    return LoadTile("Platform", TileCollision.Platform);

                // Various enemies
                case 'A':
                    return LoadEnemyTile(x, y, "MonsterA");
                case 'B':
                    return LoadEnemyTile(x, y, "MonsterB");
                case 'C':
                    return LoadEnemyTile(x, y, "MonsterC");
                case 'D':
                    return LoadEnemyTile(x, y, "MonsterD");

                // Platform block
                case '~':
                    // '~' and ':' share the same two BlockB textures; the only difference is that
                    // ':' tiles are passable.
                    return LoadVarietyTile("BlockB", 2, TileCollision.Platform);

                //Invisible Platform block
                case ':':
                    return LoadVarietyTile("BlockB", 2, TileCollision.Passable);

                // Player 1 start point
                case '1':
                    // Exactly one '1' is allowed; LoadStartTile throws on a second one.
                    return LoadStartTile(x, y);

                case '#':
                    return LoadTile("DefaultBrick", TileCollision.Impassable);

                // Unknown tile type character
                default:
                    // Any character not listed aborts the whole load; the message gives the
                    // character and its column and row.
                    throw new NotSupportedException(String.Format("Unsupported tile type character '{0}' at position {1}, {2}.", tileType, x, y));
            }
        }

        /// <summary>
        /// Creates a new tile. The other tile loading methods typically chain to this
        /// method after performing their special logic.
        /// </summary>
        /// <param name="name">
        /// Path to a tile texture relative to the Content/Tiles directory.
        /// </param>
        /// <param name="collision">
        /// The tile collision type for the new tile.
        /// </param>
        /// <returns>The new tile.</returns>
        private Tile LoadTile(string name, TileCollision collision)
        {
            // Every texture name is resolved under Tiles/, so "Platform" loads Tiles/Platform.
            return new Tile(Content.Load<Texture2D>("Tiles/" + name), collision);
        }

        /// <summary>
        /// Loads a tile with a random appearance.
        /// </summary>
        /// <param name="baseName">
        /// The content name prefix for this group of tile variations. Tile groups are
        /// name LikeThis0.png and LikeThis1.png and LikeThis2.png.
        /// </param>
        /// <param name="variationCount">
        /// The number of variations in this group.
        /// </param>
        private Tile LoadVarietyTile(string baseName, int variationCount, TileCollision collision)
        {
            // Next(2) returns 0 or 1, so a '~' cell loads BlockB0 or BlockB1. Each level builds
            // its own Random with the fixed seed, so reading the same file gives the same sequence
            // of choices.
            int index = random.Next(variationCount);
            return LoadTile(baseName + index, collision);
        }

        /// <summary>
        /// Forwards to LoadTile unchanged; the same Tiles/ prefix applies.
        /// </summary>
        private Tile LoadBrickTile(string baseName, TileCollision collision)
        {

            return LoadTile(baseName, collision);
        }
        
        /// <summary>
        /// Instantiates a player, puts him in the level, and remembers where to put him when he is resurrected.
        /// </summary>
        private Tile LoadStartTile(int x, int y)
        {
            // Player is null until the first '1' cell, so a second '1' finds it set and throws.
            if (Player != null)
                throw new NotSupportedException("A level may only have one starting point.");

            // start is kept so that StartNewLife can put the player back at this point.
            start = GetBounds(x, y).GetBottomCenter();
            player = new Player(this, start);

            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// Remembers the location of the level's exit.
        /// </summary>
        private Tile LoadExitTile(int x, int y)
        {
            // exit holds InvalidPosition until the first 'X', so a second 'X' throws.
            if (exit != InvalidPosition)
                throw new NotSupportedException("A level may only have one exit.");

            // The exit is a single point, the centre of its cell; Update tests whether the
            // player's bounding rectangle contains it.
            exit = GetBounds(x, y).Center;

            return LoadTile("Exit", TileCollision.Passable);
        }

        /// <summary>
        /// Instantiates an enemy and puts him in the level.
        /// </summary>
        private Tile LoadEnemyTile(int x, int y, string spriteSet)
        {
            // The enemy is placed from its cell's bounds with the same GetBottomCenter call that
            // places the player start.
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            enemies.Add(new Enemy(this, position, spriteSet));

            return new Tile(null, TileCollision.Passable);
        }

        /// <summary>
        /// Instantiates a gem and puts it in the level.
        /// </summary>
        private Tile LoadGemTile(int x, int y)
        {
            Point position = GetBounds(x, y).Center;
            // The gem is placed at the centre point of its cell's bounds.
            gems.Add(new Gem(this, new Vector2(position.X, position.Y), true, false));

            return new Tile(null, TileCollision.Passable);
        }

        #endregion

        #region Unloading
        /// <summary>
        /// Unloads everything loaded through this level's content manager, including the textures
        /// held by the tiles, gems and enemies.
        /// </summary>
        public void Dispose() { Content.Unload(); }
        #endregion

        #region Locational Data

        /// <summary>
        /// Gets the collision mode of the tile at a particular location.
        /// This method handles tiles outside of the levels boundries by making it
        /// impossible to escape past the left or right edges, but allowing things
        /// to jump beyond the top of the level and fall off the bottom.
        /// </summary>
        public TileCollision GetCollision(int x, int y)
        {
            // Outside the columns counts as a wall, so nothing can leave through the sides. Above
            // or below the rows counts as open, so things can jump off the top and fall off the
            // bottom.
            if (x < 0 || x >= Width)
                return TileCollision.Impassable;
            if (y < 0 || y >= Height)
                return TileCollision.Passable;

            // Cells emptied by a destroyed tile are null and behave like open space.
            return tiles[x, y] == null ? TileCollision.Passable : tiles[x, y].Collision;
        }

        public void SetCollision(int x, int y, TileCollision collision)
        {
            // The caller must pass an in-range cell that holds a tile; there is no bounds or null
            // check here.
            tiles[x, y].Collision = collision;
        }

        /// <summary>
        /// Gets the bounding rectangle of a tile in world space.
        /// </summary>        
        public Rectangle GetBounds(int x, int y)
        {
            // In-range cells that hold a tile are offset by the tile's ShiftX and ShiftY. Empty
            // cells and cells outside the grid get the plain grid rectangle, so negative cells
            // give negative coordinates.
            if ((x > -1) && (y > -1) && (x < tiles.GetLength(0)) && (y < tiles.GetLength(1)))
            {
                if (tiles[x, y] == null)
                    return new Rectangle(x * Tile.Width, y * Tile.Height, Tile.Width, Tile.Height);

                // Math.Round rounds halves to even by default, so a ShiftY of 2.5 becomes 2, 3.5
                // becomes 4 and 3.6 becomes 4.
                int shiftY = (int)Math.Round(tiles[x, y].ShiftY);
                int shiftX = (int)Math.Round(tiles[x, y].ShiftX);
                return new Rectangle(x * Tile.Width + shiftX, y * Tile.Height + shiftY, Tile.Width, Tile.Height);
            }
            return new Rectangle(x * Tile.Width, y * Tile.Height, Tile.Width, Tile.Height);
        }

        /// <summary>
        /// Gets the bounding rectangle of a tile in world space.
        /// </summary>        
        public Rectangle GetBounds(Tile t)
        {
            // A linear search over the whole grid, column by column, that returns the bounds of
            // the first cell whose tile Equals t.
            for (int x = 0; x < tiles.GetLength(0); x++)
            {
                for (int y = 0; y < tiles.GetLength(1); y++)
                {
                    if (tiles[x, y] != null && tiles[x, y].Equals(t))
                        return GetBounds(x, y);
                }
            }
            // A tile not found in the grid, including a null t, yields an empty rectangle at the
            // origin.
            return new Rectangle(0, 0, 0, 0);
        }

        public Rectangle GetCollBounds(int x, int y)
        {
            // Unlike GetBounds, this ignores tile shifts and never reads the grid, so it works for
            // any cell and for empty grids.
            return new Rectangle(x * Tile.Width, y * Tile.Height, Tile.Width, Tile.Height);
        }

        #endregion


        /// <summary>
        /// This lookup and the three below return the first entry with an equal Name, or null when
        /// none matches.
        /// </summary>
        private ParticleSettings GetParticleSettings(string name)
        {
            foreach (ParticleSettings p in this.ParticleSettings)
            {
                if (p.Name.Equals(name))
                {
                    return p;
                }
            }
            return null;
        }

        private AdvancedParticleSettings GetAdvancedParticleSettings(string name)
        {
            foreach (AdvancedParticleSettings p in this.AdvancedParticleSettings)
            {
                if (p.Name.Equals(name))
                {
                    return p;
                }
            }
            return null;
        }


        /// <summary>
        /// Gems are removed from the list once collected, so a collected gem's name no longer
        /// matches here.
        /// </summary>
        private Gem GetGem(string name)
        {
            foreach (Gem g in this.gems)
            {
                if (g.Name.Equals(name))
                {
                    return g;
                }
            }
            return null;
        }

        private Enemy GetEnemy(string name)
        {
            foreach (Enemy e in this.enemies)
            {
                if (e.Name.Equals(name))
                {
                    return e;
                }
            }
            return null;
        }

        #region Update

        /// <summary>
        /// Updates the particle effects, tiles, player, gems and enemies of the level.
        /// </summary>
        /// <param name="gameTime"></param>
        /// <param name="keyboardState"></param>
        /// <param name="gamePadState"></param>
        /// <param name="touchState"></param>
        /// <param name="orientation"></param>
        public void Update(GameTime gameTime, KeyboardState keyboardState, GamePadState gamePadState, TouchCollection touchState, AccelerometerState accelState, DisplayOrientation orientation)
        {
            // Four nearly identical loops move the emitters of the active particle systems. Each
            // finds its settings by name every frame and sets its position from EmitterPosition
            // and the settings' Object text.
            foreach (ParticleEngine p in this.ParticleEngines)
            {
                if (p.IsActive)
                {
                    ParticleSettings ps = this.GetParticleSettings(p.Name);
                    // Either separator works, so "3;4" and "3=4" both split into the two parts "3"
                    // and "4".
                    char[] charSeparators = new char[] { ';', '=' };
                    if (ps != null)
                    {
                        switch (ps.EmitterPosition)
                        {
                            case ParticleEmitterPosition.Tile:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    // Object holds "x;y" (or "x=y") in cells, and the emitter sits
                                    // 15 pixels into the cell, so "3;4" gives (105, 135). A
                                    // non-numeric part throws FormatException, and a single part
                                    // throws IndexOutOfRangeException.
                                    p.EmitterLocation = new Vector2(Tile.Width * Convert.ToInt32(split[0]) + 15, Tile.Height * Convert.ToInt32(split[1]) + 15);
                                }
                                break;
                            case ParticleEmitterPosition.Player:
                                // The emitter sits 15 pixels above the player's Position.
                                p.EmitterLocation = new Vector2(this.Player.Position.X, this.Player.Position.Y - 15);
                                break;
                            case ParticleEmitterPosition.Vector2D:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    // Vector2D treats the two numbers as world pixels, unlike
                                    // Tile, which treats them as cell indices.
                                    p.EmitterLocation = new Vector2(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]));
                                }
                                break;
                            case ParticleEmitterPosition.Gem:
                                {
                                    Gem gem = this.GetGem(ps.Object);
                                    if (gem != null)
                                    {
                                        p.EmitterLocation = gem.Position + new Vector2(15, 15);
                                    }
                                    else
                                    {
                                        // The emitter is stopped once its gem or enemy can no
                                        // longer be found by name, for example after the gem has
                                        // been collected; p.Update still runs afterwards.
                                        p.Stop();
                                    }
                                }
                                break;
                            case ParticleEmitterPosition.Enemy:
                                {
                                    Enemy enemy = this.GetEnemy(ps.Object);
                                    if (enemy != null)
                                    {
                                        p.EmitterLocation = enemy.Position - new Vector2(0, 15);
                                    }
                                    else
                                    {
                                        p.Stop();
                                    }
                                }
                                break;
                        }
                    }
                    p.Update();
                }
            }

            // The advanced systems below repeat the placement rules, but a missing gem or enemy
            // leaves the system at its last position instead of stopping it.
            foreach (SmokePlumeParticleSystem p in this.SmokePlumes)
            {
                if (p.IsActive)
                {
                    AdvancedParticleSettings ps = this.GetAdvancedParticleSettings(p.Name);
                    char[] charSeparators = new char[] { ';', '=' };
                    if (ps != null)
                    {
                        switch (ps.EmitterPosition)
                        {
                            case ParticleEmitterPosition.Tile:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    p.Position = new Vector2(Tile.Width * Convert.ToInt32(split[0]) + 15, Tile.Height * Convert.ToInt32(split[1]) + 15);
                                }
                                break;
                            case ParticleEmitterPosition.Player:
                                p.Position = new Vector2(this.Player.Position.X, this.Player.Position.Y - 15);
                                break;
                            case ParticleEmitterPosition.Vector2D:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    p.Position = new Vector2(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]));
                                }
                                break;
                            case ParticleEmitterPosition.Gem:
                                {
                                    Gem gem = this.GetGem(ps.Object);
                                    if (gem != null)
                                    {
                                        p.Position = gem.Position + new Vector2(15, 15);
                                    }
                                }
                                break;
                            case ParticleEmitterPosition.Enemy:
                                {
                                    Enemy enemy = this.GetEnemy(ps.Object);
                                    if (enemy != null)
                                    {
                                        p.Position = enemy.Position - new Vector2(0, 15);
                                    }
                                }
                                break;
                        }
                    }
                    p.Update(gameTime);
                }
            }

            foreach (ExplosionSmokeParticleSystem s in this.Smoke)
            {
                if (s.IsActive)
                {
                    AdvancedParticleSettings ps = this.GetAdvancedParticleSettings(s.Name);
                    char[] charSeparators = new char[] { ';', '=' };
                    if (ps != null)
                    {
                        switch (ps.EmitterPosition)
                        {
                            case ParticleEmitterPosition.Tile:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    s.Position = new Vector2(Tile.Width * Convert.ToInt32(split[0]) + 15, Tile.Height * Convert.ToInt32(split[1]) + 15);
                                }
                                break;
                            case ParticleEmitterPosition.Player:
                                s.Position = new Vector2(this.Player.Position.X, this.Player.Position.Y - 15);
                                break;
                            case ParticleEmitterPosition.Vector2D:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    s.Position = new Vector2(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]));
                                }
                                break;
                            case ParticleEmitterPosition.Gem:
                                {
                                    Gem gem = this.GetGem(ps.Object);
                                    if (gem != null)
                                    {
                                        s.Position = gem.Position + new Vector2(15, 15);
                                    }
                                }
                                break;
                            case ParticleEmitterPosition.Enemy:
                                {
                                    Enemy enemy = this.GetEnemy(ps.Object);
                                    if (enemy != null)
                                    {
                                        s.Position = enemy.Position - new Vector2(0, 15);
                                    }
                                }
                                break;
                        }
                    }
                    s.Update(gameTime);
                }
            }

            foreach (ExplosionParticleSystem ex in this.Explosions)
            {
                if (ex.IsActive)
                {
                    AdvancedParticleSettings ps = this.GetAdvancedParticleSettings(ex.Name);
                    char[] charSeparators = new char[] { ';', '=' };
                    if (ps != null)
                    {
                        switch (ps.EmitterPosition)
                        {
                            case ParticleEmitterPosition.Tile:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    ex.Position = new Vector2(Tile.Width * Convert.ToInt32(split[0]) + 15, Tile.Height * Convert.ToInt32(split[1]) + 15);
                                }
                                break;
                            case ParticleEmitterPosition.Player:
                                ex.Position = new Vector2(this.Player.Position.X, this.Player.Position.Y - 15);
                                break;
                            case ParticleEmitterPosition.Vector2D:
                                {
                                    String[] split = ps.Object.Split(charSeparators);
                                    ex.Position = new Vector2(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]));
                                }
                                break;
                            case ParticleEmitterPosition.Gem:
                                {
                                    Gem gem = this.GetGem(ps.Object);
                                    if (gem != null)
                                    {
                                        ex.Position = gem.Position + new Vector2(15, 15);
                                    }
                                }
                                break;
                            case ParticleEmitterPosition.Enemy:
                                {
                                    Enemy enemy = this.GetEnemy(ps.Object);
                                    if (enemy != null)
                                    {
                                        ex.Position = enemy.Position - new Vector2(0, 15);
                                    }
                                }
                                break;
                        }
                    }
                    ex.Update(gameTime);
                }
            }
            //Execute game logic only if not frozen, else just apply physics
            if (!this.Player.IsAlive ||
                (UsingTimeRemaining && TimeRemaining == TimeSpan.Zero))
            {
                // The player is frozen: while dead, or with the clock in use and empty, only
                // physics runs, and no scripts, tiles, gems or enemies are updated. This equality
                // check works because the clamp at the end of Update pins the clock to exactly
                // zero.
                this.Player.ApplyPhysics(gameTime);
            }
            else if (ReachedExit)
            {   //Player has reached exit

                // Time drains about 100 times faster than real time. At 60 frames per second the
                // elapsed time is about 0.0167 s, which gives round(1.67) = 2 seconds per frame,
                // worth 2 × 5 = 10 points.
                int seconds =(int) Math.Round(gameTime.ElapsedGameTime.TotalSeconds * 100);
                // This cap stops the countdown from adding points beyond what is left. With 1.3 s
                // left, ceil gives 2, the clock drops to -0.7 s and is clamped to zero, and 10
                // points are added. With the clock at zero the cap makes seconds 0, so no more
                // points are added.
                seconds = Math.Min(seconds, (int)Math.Ceiling(TimeRemaining.TotalSeconds));
                timeRemaining -= TimeSpan.FromSeconds(seconds);
                score += seconds * PointsPerSecond;
            }
            //Normal game execution
            else
            {

                // Normal play runs in a fixed order. Scripts and shots come first, then tiles, the
                // clock and the player; collisions with gems, hazards and enemies come after the
                // player has moved this frame.
                foreach (ScriptClass s in Scripts)
                {
                    s.Update(gameTime);
                }

                shootMan.Update(gameTime);

                // Runs after shootMan.Update, so hits are tested against this frame's projectile
                // positions.
                UpdateProjectiles(gameTime);

                for (int x = 0; x < Width; ++x)
                {
                    for (int y = 0; y < Height; ++y)
                    {
                        //Update all tiles
                        if (tiles[x, y] != null && tiles[x, y].Update(gameTime) == true)
                        {   //A tile can be destroyed
                            // A tile whose Update returns true is removed, and its cell becomes
                            // null, which GetCollision treats as passable.
                            tiles[x, y] = null;
                        }
                    }
                }
                // The clock counts down during normal play even when UsingTimeRemaining is false;
                // the clamp below keeps it from going negative.
                timeRemaining -= gameTime.ElapsedGameTime;
                Player.Update(gameTime, keyboardState, gamePadState, touchState, accelState, orientation);
                UpdateGems(gameTime);
                UpdateRotatingObjects(gameTime);

                //Get bounding box
                Rectangle bounds = Player.BoundingRectangle;

                // Top at or below the grid's pixel height means the player has dropped completely
                // out of the bottom row.
                if (bounds.Top >= Height * Tile.Height) //Kill if player falls
                    OnPlayerKilled(null);

                UpdateEnemies(gameTime);

                //Check whether the living player reached the exit
                if (player.IsAlive)
                {
                    // Checked after the enemies have been updated, so a player killed this frame
                    // cannot reach the exit in the same frame.
                    if (Player.BoundingRectangle.Contains(exit))
                        OnExitReached();
                }
            }

            // Clamp the time remaining at zero.
            if (timeRemaining < TimeSpan.Zero)
                timeRemaining = TimeSpan.Zero;
        }



        /// <summary>
        /// Must be called before any Content-based loading on a level built with the parameterless
        /// constructor, which leaves content null.
        /// </summary>
        public void loadContentManager(IServiceProvider serviceProvider)
        {
            content = new ContentManager(serviceProvider, "Content");
        }

        /// <summary>
        /// An index loop, so a gem can be removed inside the loop. After RemoveAt, i-- makes the
        /// next pass read the element that slid down into slot i, so no gem is skipped.
        /// </summary>
        public void UpdateGems(GameTime gameTime)
        {
            for (int i = 0; i < gems.Count; i++)
            {
                Gem gem = gems[i];
                gem.Update(gameTime);

                if (gem.BoundingCircle.Intersects(this.Player.BoundingRectangle))
                {
                    if (gem.Collectable)
                    {
                        // The gem is removed before OnGemCollected, so any events it runs already
                        // see it gone from the list.
                        gems.RemoveAt(i--);
                        OnGemCollected(gem, Player);
                    }
                    else
                    {
                        // A gem that cannot be collected runs its events on every frame the player
                        // overlaps it, passing the gem and the real game time.
                        foreach (Event e in gem.Event)
                        {
                            this.player.ExecuteEvent(e, gem, gameTime);

                        }
                    }

                }

            }
        }

        /// <summary>
        /// Animates each enemy and the player and allows them to kill each other.
        /// </summary>
        public void UpdateEnemies(GameTime gameTime)
        {
            // Killed enemies are collected here and removed after the loop, because removing from
            // a list during its foreach would throw.
            List<Enemy> killedInThisUpdate = new List<Enemy>();

            foreach (Enemy enemy in enemies)
            {
                enemy.Update(gameTime);

                // Work out how close they feel
                Vector2 intersectionDepth = enemy.BoundingRectangle.GetIntersectionDepth(this.Player.BoundingRectangle);

                // A stomp: the enemy must be killable, the overlap must have a positive Y depth,
                // and the player must be moving down, since Y grows downwards in screen space.
                // Each stomp takes 2 life, so an enemy with 3 life needs two stomps.
                if (enemy.Killable && intersectionDepth.Y > 0 && Player.Velocity.Y > 0f)
                {
                    // If we say we can be attacked from above and are higher than the player.......
                    enemy.Life = enemy.Life - 2;                        // ow
                    // Dead enemies play their kill sound at once and are removed after the loop.
                    if (enemy.Life <= 0)
                    {                               // If we die...
                        killedInThisUpdate.Add(enemy);  // Marked for removal.
                        enemy.killSound.Play();
                    }
                }
                else if (intersectionDepth.X > 2 || intersectionDepth.Y > 2)
                {
                    // If we don't follow gravity or we follow gravity and we are visible...
                    if (!enemy.FollowsGravity || (enemy.FollowsGravity && enemy.Visible))
                    {
                        // Without a stomp, an overlap deeper than 2 pixels on either axis kills
                        // the player. Gravity-following enemies do this only while visible; other
                        // enemies do it visible or not.
                        OnPlayerKilled(enemy);
                    }
                }
            }

            foreach (Enemy enemy in killedInThisUpdate)
            {
                enemies.Remove(enemy);
            }
        }

        /// <summary>
        /// A hit kills the player through Player.OnKilled directly, without an enemy, and the break
        /// stops checking after the first hit.
        /// </summary>
        public void UpdateRotatingObjects(GameTime gameTime)
        {
            foreach (RotationNode node in this.RotatingNodes)
            {
                // If the rotation point of the node/objects is colliding with the player...
                if (node.CheckCollision(this.Player))
                {
                    // Bye bye
                    this.Player.OnKilled();
                    // Return... Do not iterate through the rest. We don't need to.
                    break;
                }
            }
        }

        /// <summary>
        /// Each projectile can hit at most one enemy, for 1 life per hit, and it is also tested
        /// against a tile. Projectiles that hit are gathered and removed after the loop.
        /// </summary>
        public void UpdateProjectiles(GameTime gameTime)
        {
            List<Projectile> hitProjectiles = new List<Projectile>();
            foreach (Projectile p in shootMan.projectiles)
            {
                foreach (Enemy e in enemies)
                {
                    if (p.BoundingBox.Intersects(e.BoundingRectangle))
                    {
                        e.Life = e.Life - 1;
                        if (e.Life <= 0)
                        {
                            // The break right after this removal matters: it ends the inner
                            // foreach over enemies before that enumeration can go on over a
                            // changed list.
                            enemies.Remove(e);
                            e.killSound.Play();
                        }
                        hitProjectiles.Add(p);
                        break;
                    }
                }
                // The tile tested is one row above the cell the projectile's position falls in.
                // With Position.Y / Tile.Height = 5.4, floor gives row 5 and the test uses row 4.
                int TileX = (int)Math.Floor(p.Position.X / Tile.Width);
                int TileY = ((int)Math.Floor(p.Position.Y / Tile.Height) - 1);
                Rectangle Tilebounds = GetBounds(TileX, TileY);
                // GetTile returns null outside the grid, so projectiles beyond the level edges are
                // never removed here.
                if (GetTile(TileX, TileY) != null && Tilebounds.Intersects(p.BoundingBox))
                {
                    hitProjectiles.Add(p);
                    
                }
            }
            // A projectile added twice, once for an enemy and once for a tile, is removed the
            // first time; the second Remove finds nothing.
            foreach (Projectile pro in hitProjectiles)
            {
                shootMan.projectiles.Remove(pro);
            }
        }

        /// <summary>
        /// Called when a gem is collected.
        /// </summary>
        /// <param name="gem">The gem that was collected.</param>
        /// <param name="collectedBy">The player who collected this gem.</param>
        void OnGemCollected(Gem gem, Player collectedBy)
        {
            // Every collected gem adds its PointValue to the shared static score.
            score += gem.PointValue;
            if(!string.IsNullOrWhiteSpace(gem.Name))
                CollectedItems.Add(gem.Name);

            //Execute all Events for gem collect
            foreach (Event e in gem.Event)
            {
                // Unlike the overlap events in UpdateGems, collect events get no source gem and a
                // new GameTime with zero elapsed time.
                this.Player.ExecuteEvent(e, null, new GameTime());
            }

            gem.OnCollected(collectedBy);
        }

        /// <summary>
        /// Called when the player is killed.
        /// </summary>
        void OnPlayerKilled(Enemy killedBy)
        {
            // Both enemy kills and fall deaths come through here; a fall passes null as the
            // killer.
            player.OnKilled(killedBy);
        }

        /// <summary>
        /// Called when the player reaches the level's exit.
        /// </summary>
        void OnExitReached()
        {
            // Setting reachedExit last makes the next Update run the countdown branch instead of
            // normal play.
            Player.OnReachedExit();
            exitReachedSound.Play();
            reachedExit = true;
        }

        /// <summary>
        /// Restores the player to the starting point to try the level again.
        /// </summary>
        public void StartNewLife()
        {
            // Puts the player back at the start saved by LoadStartTile or by
            // UpdateTextures(SpriteBatch), and plays the level song from the start.
            Player.Reset(start);
            MediaPlayer.Play(levelSound);
        }

        /// <summary>
        /// Reloads each tile texture as Tiles/ plus TextureName, whereas
        /// UpdateTextures(SpriteBatch) loads TextureName as given, without the prefix.
        /// </summary>
        public void UpdateTextures()
        {
            Tile t;
            for (int x = tiles.GetLowerBound(0); x <= tiles.GetUpperBound(0); x++)
            {
                for (int y = tiles.GetLowerBound(1); y <= tiles.GetUpperBound(1); y++)
                {
                    t = tiles[x, y];
                    if (t != null)
                    {
                        t.Texture = Content.Load<Texture2D>("Tiles/" + t.TextureName);
                    }
                }
            }
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draw everything in the level from background to foreground.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch)
        {
            // Clearing happens before both batches, so the layers and world are drawn over the
            // random colour.
            if (this.PsychoMode)
            {
                spriteBatch.GraphicsDevice.Clear(PlatformerGame.GetRandomColor());
            }

            // The layers use no transform; each one receives the camera position and the level's
            // pixel height.
            spriteBatch.Begin();
            for (int i = 0; i < Layers.Count; ++i)
            {
                // The layers use the camera position from before this frame's ScrollCamera call.
                Layers[i].Draw(spriteBatch, cameraPosition_X, cameraPosition_Y, Height * Tile.Height);
            }
            spriteBatch.End();
            // The camera is scrolled only after the layers are drawn, so the world batch below
            // uses the new position.
            ScrollCamera(spriteBatch.GraphicsDevice.Viewport);
            // Translating by the negative camera position turns world coordinates into screen
            // coordinates for everything in the second batch.
            Matrix transform = Matrix.CreateTranslation(-cameraPosition_X, -cameraPosition_Y, 0);


            // Immediate mode draws in call order, so later calls appear on top: other players,
            // tiles, simple particles, shots, gems, the player, enemies, rotating nodes, then the
            // advanced systems.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp,
                DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, transform);

            // Only while the multiplayer connection is up; every listed position except this
            // client's own ID is drawn.
            if(MPHandler.status == GameServerStatus.Connected)
            {
                foreach (PlayerPosition pos in MPHandler.Positions)
                {
                    if(pos.ID != MPHandler.ID)
                    {
                        DrawMPPlayer(pos, spriteBatch);
                    }
                }
            }

            // Tiles come after the other players' markers, so a marker behind a tile is hidden by
            // it.
            DrawTiles(spriteBatch, gameTime);

            foreach (ParticleEngine p in this.ParticleEngines)
            {
                if (p.IsActive) p.Draw(spriteBatch);
            }

            shootMan.Draw(gameTime, spriteBatch);

            foreach (Gem gem in gems)
            {
                gem.Draw(gameTime, spriteBatch);
            }

            Player.Draw(gameTime, spriteBatch);

            foreach (Enemy enemy in enemies)
            {
                enemy.Draw(gameTime, spriteBatch);
            }

            foreach (RotationNode node in RotatingNodes)
            {
                node.Draw(gameTime, spriteBatch);
            }

            // The advanced systems are also handed the camera transform.
            foreach (SmokePlumeParticleSystem p in this.SmokePlumes)
            {
                p.Draw(gameTime, spriteBatch, transform);
            }

            foreach (ExplosionSmokeParticleSystem s in this.Smoke)
            {
                s.Draw(gameTime, spriteBatch, transform);
            }

            foreach (ExplosionParticleSystem ex in this.Explosions)
            {
                ex.Draw(gameTime, spriteBatch, transform);
            }
            // Ends the batch begun at the Begin call above; every world draw in this method must
            // happen between the two.
            spriteBatch.End();

        }

        /// <summary>
        /// The ring drawn for the other players, created on first use.
        /// </summary>
        private Texture2D mpPlayerTexture;

        /// <summary>
        /// Draws another client's ring in red, offset left 18 and up 25 from its reported position,
        /// with its name, if any, further up and left in PlatformerGame.infoFont.
        /// </summary>
        public void DrawMPPlayer(PlayerPosition pos, SpriteBatch spriteBatch)
        {
            // A radius of 12 gives a 26 by 26 ring texture, created once for this level.
            Texture2D tx = mpPlayerTexture ??= CreateCircle(12, spriteBatch);
            spriteBatch.Draw(tx,
                new Vector2((float)pos.PosX - 18, (float)pos.PosY - 25),
                Color.Red);

            if(pos.Name != null)
            {
                spriteBatch.DrawString(PlatformerGame.infoFont,
                    pos.Name,
                    new Vector2((float)pos.PosX - 50, (float)pos.PosY - 60),
                    Color.Red);
            }
        }

        /// <summary>
        /// Scrolls the camera to accomodate visability.
        /// </summary>
        private void ScrollCamera(Viewport viewport)
        {
            //  Absolute camera positions for corners facilitating screen transition.
            float pad = viewport.Width * .45f;
            // A dead zone for horizontal scrolling: 45% of the viewport is padding on each side,
            // leaving the middle 10%. With an 800-pixel viewport the camera moves only when the
            // player leaves camera+360 to camera+440.
            float left = cameraPosition_X + pad;
            float right = cameraPosition_X + viewport.Width - pad;
            // Vertically, 30% of the viewport is padding at the top and at the bottom. With 480
            // pixels the free band runs from camera+144 to camera+336.
            float up = cameraPosition_Y + viewport.Height * .3f;
            float down = cameraPosition_Y + viewport.Height - viewport.Height * .3f;

            float dx = 0f;    // the change in this frame
            float dy = 0f;

            // determine whether screen should scroll left/right
            if (Player.Position.X < left)
                dx = Player.Position.X - left;
            else if (Player.Position.X > right)
                dx = Player.Position.X - right;
            // determine whether screen should scroll up/down
            if (Player.Position.Y < up)
                dy = Player.Position.Y - up;
            else if (Player.Position.Y > down)
                dy = Player.Position.Y - down;

            // The camera cannot show anything past the level edges. For a 100-cell-wide level the
            // largest X is 100 × Tile.Width minus the viewport width.
            float maxCameraPositionX = Tile.Width * Width - viewport.Width;
            cameraPosition_X = MathHelper.Clamp(cameraPosition_X + dx, 0.0f, maxCameraPositionX);

            float maxCameraPositionY = Tile.Height * Height - viewport.Height;
            cameraPosition_Y = MathHelper.Clamp(cameraPosition_Y + dy, 0.0f, maxCameraPositionY);
        }

        /// <summary>
        /// Draws each tile in the level.
        /// </summary>
        private void DrawTiles(SpriteBatch spriteBatch, GameTime gameTime)
        {
            // Only the columns that can be visible are drawn; every row is drawn. The first column
            // comes from the camera's left edge, and the last is a viewport's width of whole tiles
            // further on.
            int left = (int)Math.Floor(cameraPosition_X / Tile.Width);
            int right = left + spriteBatch.GraphicsDevice.Viewport.Width / Tile.Width;
            // The last column is clamped to the grid; the first needs no clamp because
            // ScrollCamera keeps the camera X at zero or more.
            right = Math.Min(right, Width - 1);

            for (int y = 0; y < Height; ++y)
            {
                for (int x = left; x <= right; ++x)
                {
                    if (tiles[x, y] != null)
                    {
                        // If there is a visible tile in that position
                        Texture2D texture = tiles[x, y].Texture;
                        if (texture != null)
                        {
                            // Draw it in screen space.
                            Vector2 position = new Vector2(x, y) * Tile.Size + new Vector2(tiles[x, y].ShiftX, tiles[x, y].ShiftY);
                            // Tiles are drawn at their grid position plus the unrounded shift,
                            // while GetBounds rounds the shift.
                            spriteBatch.Draw(texture, position, Color.White);

                            // In debug mode, unstable tiles and tiles with events are drawn a
                            // second time with a tint on top of the normal draw.
                            if (DEBUG_MODE)
                            {
                                if (tiles[x, y].Collision == TileCollision.Unstable)
                                    spriteBatch.Draw(texture, position, Color.OrangeRed);

                                if (tiles[x, y].Event.Count > 0)
                                    spriteBatch.Draw(texture, position, Color.Orange);
                            }
                        }

                        // Hidden tiles are outlined in blue using their rounded, shifted bounds.
                        if (DEBUG_MODE)
                        {
                            if (tiles[x, y].Collision == TileCollision.Hidden)
                            {
                                DrawRectangle(this.GetBounds(x, y), Color.Blue, spriteBatch);
                            }

                        }
                    }
                }
            }
        }
                
        public Texture2D WhiteTexture { get; set; }

        /// <summary>
        /// Creates the 1×1 white texture once, on first use; later calls keep the existing texture.
        /// </summary>
        public void SetWhiteTexture(SpriteBatch spriteBatch)
        {
            if (WhiteTexture == null)
            {
                WhiteTexture = new Texture2D(spriteBatch.GraphicsDevice, 1, 1);
                WhiteTexture.SetData<Color>(new Color[] { Color.White });
            }
        }

        /// <summary>
        /// Draws a one-pixel outline. The bottom and right lines sit at Bottom and Right, one pixel
        /// past the rectangle, and the right line is one pixel taller so it also covers the
        /// bottom-right corner.
        /// </summary>
        public void DrawRectangle(Rectangle rectangle, Color color,SpriteBatch spriteBatch)
        {
            SetWhiteTexture(spriteBatch);
            // Upper Horizontal
            spriteBatch.Draw(WhiteTexture,
                new Rectangle(rectangle.Left, rectangle.Top, rectangle.Width, 1),
                color);
            // Lower Horizontal
            spriteBatch.Draw(WhiteTexture,
                new Rectangle(rectangle.Left, rectangle.Bottom, rectangle.Width, 1),
                color);            
            // Left
            spriteBatch.Draw(WhiteTexture,
                new Rectangle(rectangle.Left, rectangle.Top, 1, rectangle.Height),
                color);
            // Right
            spriteBatch.Draw(WhiteTexture,
                new Rectangle(rectangle.Right, rectangle.Top, 1, rectangle.Height + 1),
                color);
        }

        /// <summary>
        /// The texture is 2 × radius + 2 pixels square, so a radius of 12 gives 26 × 26. Pixels
        /// that are not set keep the default all-zero Color, which is transparent.
        /// </summary>
        public Texture2D CreateCircle(int radius, SpriteBatch spriteBatch)
        {
            int outerRadius = radius * 2 + 2;
            Texture2D texture = new Texture2D(spriteBatch.GraphicsDevice, outerRadius, outerRadius);

            Color[] data = new Color[outerRadius * outerRadius];

            // A step of 1/radius radians moves about one pixel along the ring. With radius 12 the
            // loop plots about 76 points around the ring, whose circumference is 2π × 12 ≈ 75.4.
            double angleStep = 1f / radius;

            for (double angle = 0; angle < Math.PI * 2; angle += angleStep)
            {
                int x = (int)Math.Round(radius + radius * Math.Cos(angle));
                int y = (int)Math.Round(radius + radius * Math.Sin(angle));

                // x and y each run from 0 to 2 × radius; the +1 shifts the ring one column right,
                // still inside the 2 × radius + 2 width.
                data[y * outerRadius + x + 1] = Color.White;
            }

            texture.SetData(data);
            return texture;
        }

        /// <summary>
        /// Finishes a level built by the empty constructor or by deserialization. It places the
        /// player and exit from the stored tile coordinates, creates particle systems and layers,
        /// loads tile, gem, enemy and rotating-object content, and starts the sounds. Content must
        /// already exist.
        /// </summary>
        public void UpdateTextures(SpriteBatch spriteBatch)
        {
            // start is refreshed here so that StartNewLife returns the player to the start read
            // from StartX and StartY.
            start = GetBounds(StartX, StartY).GetBottomCenter();
            player.Position = start;
            player.Reset(start);
            // Links the player to this level, which the player built by the second constructor
            // lacks.
            player.Level = this;

            // The exit point comes from ExitX and ExitY, the centre of that cell's bounds; there
            // is no check that a valid exit was given.
            exit = GetBounds(ExitX, ExitY).Center;

            // LoadParticles adds to the existing lists, so calling this method again creates
            // duplicate particle systems.
            LoadParticles();

            if (Layers == null)
                Layers = new List<Layer>();

            for (int i = 0; i < Layers.Count; ++i)
            {
                Layer layer = Layers[i];
                // Each layer is replaced by a new Layer built from its stored texture name and
                // scroll rates, so it loads through this level's content manager.
                Layers[i] = new Layer(Content, layer.TextureName, layer.ScrollRateX, layer.ScrollRateY);
            }

            Tile t;
            for (int x = tiles.GetLowerBound(0); x <= tiles.GetUpperBound(0); x++)
            {
                for (int y = tiles.GetLowerBound(1); y <= tiles.GetUpperBound(1); y++)
                {
                    t = tiles[x, y];
                    if (t != null && t.TextureName != null && !t.TextureName.Equals(""))
                    {
                        // Here TextureName is a full content path; tiles with a null or empty name
                        // keep no texture and are skipped by DrawTiles.
                        t.Texture = Content.Load<Texture2D>(t.TextureName);
                    }
                }
            }

            foreach (Gem gem in gems)
            {
                if (gem != null && gem.TextureName != null && !gem.TextureName.Equals(""))
                {
                    gem.LoadContent();
                    // The gem's base position is the top-left of its cell's bounds. gem.tileX and
                    // gem.tileY must lie inside the grid, or the startTile lookup below throws.
                    Point p = this.GetBounds(gem.tileX, gem.tileY).Location;
                    gem.basePosition = new Vector2(p.X, p.Y);
                    gem.startTile = tiles[gem.tileX, gem.tileY];
                }
            }

            foreach (Enemy enemy in enemies)
            {
                if (enemy != null && enemy.TextureName != null && !enemy.TextureName.Equals(""))
                {
                    // The enemy is moved to its cell's GetBottomCenter point before its sprite set
                    // is loaded.
                    Vector2 pos = GetBounds(enemy.tileX, enemy.tileY).GetBottomCenter();
                    enemy.Position = pos;
                    enemy.LoadContent(enemy.SpriteSet);

                }
            }

            foreach (RotationNode node in RotatingNodes)
            {
                foreach (RotatingObject rotObj in node.Objects)
                {
                    if (!string.IsNullOrEmpty(rotObj.TextureName))
                    {
                        // Rotating objects load their content through this level and are skipped
                        // when they have no texture name.
                        rotObj.LoadContent(this);
                    }
                }
            }

            // Loads the sounds and starts the music, under the same conditions as in the stream
            // constructor.
            LoadSounds();
        }
        #endregion

        #region Interface (for plugins)
        /// <summary>
        /// A bounds-checked read: cells outside the grid return null, just like empty cells.
        /// </summary>
        public Tile GetTile(int x, int y)
        {
            if ((x > -1) && (y > -1) && (x < tiles.GetLength(0)) && (y < tiles.GetLength(1)))
            {
                return tiles[x, y];
            }
            return null;
        }

        /// <summary>
        /// Stores the message and its duration as given; the int duration becomes a float.
        /// </summary>
        public void WriteText(string msg, int duration)
        {
            Message = msg;
            MessageDuration = duration;
        }

        /// <summary>
        /// Fires at most once per half second of wall-clock time and costs 5 points of the shared
        /// score. With a score below 5, or within 0.5 s of the last shot, nothing happens.
        /// </summary>
        public void FireAction()
        {
            // DateTime.Now is used rather than game time, so the cooldown keeps running while the
            // game is paused or slowed.
            double secondsSinceLastShot = DateTime.Now.Subtract(shootMan.lastShot).TotalSeconds;
            if (secondsSinceLastShot > 0.5 && Score >= 5)
            {
                shootMan.lastShot = DateTime.Now;
                float additionalX = 0;
                score -= 5;
                // When the sprite is flipped horizontally, 250 is added to the player's X
                // velocity; otherwise 250 is subtracted. For example, an X velocity of 100 gives
                // 350 flipped and -150 unflipped.
                if (player.flip == SpriteEffects.FlipHorizontally)
                { additionalX = this.Player.Velocity.X + 250; }
                else { additionalX = this.Player.Velocity.X - 250; }

                // The shot starts at the player's position and uses the Sprites/Coin texture,
                // loaded through this level's content manager.
                shootMan.Shoot(this.Player.Position, new Vector2(0.0f, 20),
                   new Vector2(additionalX, -10), Content.Load<Texture2D>("Sprites/Coin"), false, true);
            }
        }
        #endregion
    }
}
