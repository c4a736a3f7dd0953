/*
 * Runs the arena game itself: Begin loads models, fonts and backgrounds, fills DataMgr's entity,
 * body and emitter arrays in one fixed key layout (players 0–3, then 900 projectile slots, then
 * enemy blocks by type) and creates four async updaters. Update reads input first, then, once a
 * player has joined, advances waves and activations, starts the async projectile, enemy and
 * particle work, moves players on the main thread, frames the camera around them, and ends the
 * updates with collision in between. Draw renders the crossfading backgrounds, the rotating arena,
 * players, enemies, explosions and instanced projectiles, optionally inside bloom, and then the
 * HUD. RestartGame puts every pooled entity back to inert and returns to the menu, and
 * UpdateDuringMenus drives the camera while menus are shown. Begin must run before Update or Draw,
 * and End releases the updaters.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValtaRa;
using ValtaRa.Physics;
using ValtaRa.Gameplay;
using ValtaRa.Graphics;
using System.Collections.Generic;
using System.Text;

namespace ValtaRa
{
    /// <summary>
    /// Keeps the per-session gameplay state in instance fields, while the game entities live in
    /// DataMgr's static arrays, which this class fills and indexes by entity key.
    /// </summary>
    public class GamePlayState
    {
        /// <summary>
        /// Update skips all simulation while this is true, and Draw stops the arena spin and the
        /// player hover.
        /// </summary>
        public bool Paused
        {
            get { return paused; }
            set { paused = value; }
        }

        SpriteBatch spriteBatch;

        /// <summary>
        /// Besides capping player HP, this value is added into the entity array size in
        /// initializeData, where 800 plus this 100 gives exactly the 900 projectile slots.
        /// </summary>
        const int playerMaxHP = 100;

        /// <summary>
        /// Also serves as the camera follow rate in Update and as the multiplier that turns a
        /// player's energy value into the HUD number.
        /// </summary>
        const float playerMass = 10;

        const float playerSpeed = 16;

        GraphicsDevice device;
        /// <summary>
        /// Depth and stencil are switched on in Begin; Draw puts this state back on the device
        /// after the background SpriteBatch pass, which leaves its own depth state behind.
        /// </summary>
        DepthStencilState ds = new DepthStencilState();
        SamplerState samplerState = new SamplerState();
        /// <summary>
        /// Only used when Definitions.BloomEffect is set, as the settings passed to
        /// BloomManager.BeginBloom.
        /// </summary>
        BloomSettings bloomSettings = new BloomSettings(0.25f, 3.0f, 2.0f, 1f, 1f, 1f);


        /// <summary>
        /// Entity keys of the four players, which are also their input and PlayerIndex numbers.
        /// </summary>
        int[] playerKeys = { 0, 1, 2, 3 };

        /// <summary>
        /// Slots 0–3 are the player ships, 4–8 the enemy models that an enemy entity's ModelIndex
        /// selects, 9 the arena and 10 the model drawn by hardware instancing and the instanced
        /// emitters.
        /// </summary>
        Model[] models;
        /// <summary>
        /// Absolute bone transforms of models[10], computed once in Begin and handed to every
        /// instanced draw.
        /// </summary>
        Matrix[] instanceBones;
        List<Matrix[]> enemyBones = new List<Matrix[]>();

        List<Matrix> blueInstanceTransforms = new List<Matrix>();
        List<Matrix> greenInstanceTransforms = new List<Matrix>();
        List<Matrix> redInstanceTransforms = new List<Matrix>();
        List<Matrix> violetInstanceTransforms = new List<Matrix>();

        /// <summary>
        /// Holds one instance element per projectile slot and is overwritten with Discard each
        /// frame in DrawModelHardwareInstancing.
        /// </summary>
        DynamicVertexBuffer instanceVertexBuffer;

        /// <summary>
        /// Indexed by player key (0–3) for player explosions and by entity ModelIndex (4–8) for
        /// enemy and projectile explosions, so its nine entries cover ModelIndex 0 to 8.
        /// </summary>
        Vector3[] colors = new Vector3[]{
            Color.Turquoise.ToVector3(),
            Color.PaleGreen.ToVector3(),
            Color.Red.ToVector3(),
            Color.Violet.ToVector3(),
            new Vector3(1f, 0.5f, 0f),
            new Vector3(0.5f, 1f, 0f),
            new Vector3(0f, 1f, 1f),
            new Vector3(0f, 1f, 1f),
            new Vector3(1f, 0f, 1f)
            };

        /// <summary>
        /// Entry 0 scales player explosions, 1 most enemy explosions, 2 explosions of enemies with
        /// ModelIndex 7 or 8, and 3 projectile impacts.
        /// </summary>
        Vector3[] emitterScales = new Vector3[]{
            new Vector3(1.8f, 1.8f, 1f),
            new Vector3(1f, 1f, 1f),
            new Vector3(1.4f, 1.4f, 1f),
            new Vector3(0.5f, 0.2f, 1f)
        };

        public static Vector3[] BoundaryScales = {
            Vector3.One,
            new Vector3(2,2,2),
            new Vector3(4,4,4),
            new Vector3(1f, 0.2f, 0.5f)
        };

        Quad projectile;
        Quad particle;

        int[] activeProjectiles;

        /// <summary>
        /// Element k belongs to projectile entity key k + 4; Draw writes World, ColorIndex and
        /// DrawBool (1 for active, -1 for inert) before uploading the whole array.
        /// </summary>
        VertexInstanceWorldColorIndex[] instanceTransforms
        = new VertexInstanceWorldColorIndex[900];

        /// <summary>
        /// Cycled every frame and applied as the diffuse colour of arena mesh 2.
        /// </summary>
        Vector3 gridColor = new Vector3(1, 0, 0);

        /// <summary>
        /// Grows by 3 degrees per second while play runs and wraps at 2π; the matrix keeps the last
        /// angle while paused or after game over.
        /// </summary>
        float arenaAngleY;
        Matrix arenaRotationMatrix;

        /// <summary>
        /// Per-player bob offset; it is only recomputed while unpaused and outside the main menu,
        /// so players hold still otherwise.
        /// </summary>
        float[] hoveringHeight = new float[4];

        Camera camera;
        Matrix view = Matrix.Identity;
        Matrix projection = Matrix.Identity;

        // Camera restrictions
        float minX;
        /// <summary>
        /// Together with minX, maxX and maxZ this is the rectangle that Update fits around the
        /// look-at point and every active player, clamped to ±42.
        /// </summary>
        float minZ;
        float maxX;
        float maxZ;
        float camMinDistance = 56f;
        /// <summary>
        /// The distance range the multiplayer camera interpolates across, from the framed spread of
        /// the players.
        /// </summary>
        float camMaxDistance = 110f;

        /// <summary>
        /// Update replaces this with the unnormalized (0, -1, -0.6), of length about 1.166, so the
        /// real camera offset is that factor times the chosen distance.
        /// </summary>
        Vector3 cameraDirection = Vector3.Normalize(new Vector3(0, -1, -0.6f));

        /// <summary>
        /// Unsigned, so decrementing from 0 wraps to uint.MaxValue, which the ≥ 5 check in
        /// UpdateDuringMenus catches.
        /// </summary>
        uint menuPlayerFocus;
        /// <summary>
        /// Orbit position of the menu camera; UpdateDuringMenus rotates it around the Y axis every
        /// frame, and leaving the game resets it.
        /// </summary>
        Vector3 menuCameraPosition = new Vector3(0, 30, 72);
        Vector3 menuCameraLookAt = new Vector3(0,0,18);
        Vector3 finalMenuCameraPos = new Vector3();

        /// <summary>
        /// The HP, score and energy builders get fixed prefixes in Begin; the HUD cuts each back to
        /// its prefix length and appends the number, so the text is rebuilt without new strings
        /// every frame.
        /// </summary>
        StringBuilder playerStrBuilder = new StringBuilder(10);
        StringBuilder hpStrBuilder = new StringBuilder(8);
        StringBuilder scoreStrBuilder = new StringBuilder(50);
        StringBuilder energyStrBuilder = new StringBuilder(16);

        /// <summary>
        /// Per-player countdowns: the respawn delay for a dead player, or a five-second grace
        /// period for the player who signed out.
        /// </summary>
        TimeSpan[] playerTimers =
        {
            GameplayDefinitions.PlayerRespawnDelay,
            GameplayDefinitions.PlayerRespawnDelay,
            GameplayDefinitions.PlayerRespawnDelay,
            GameplayDefinitions.PlayerRespawnDelay
        };

        Keys[] playerStartKeys = { Keys.F1, Keys.F2, Keys.F3, Keys.F4 };
        Color fontEnergyColor;
        /// <summary>
        /// Cycling colour shared by the empty-energy readout, the name-entry prompt and the join
        /// prompts.
        /// </summary>
        Vector3 tempLowEnergyColor = Vector3.One;

        bool paused = false;
        bool ctrlDisconnect = false;
        /// <summary>
        /// Set by the sign-out event; while true, Update counts down the quitter's timer even when
        /// paused, and the HUD shows the sign-back-in message.
        /// </summary>
        bool playerSignedOut;

        TimeSpan elapsedFrameTime = TimeSpan.Zero;
        TimeSpan bgTimeMax = new TimeSpan(0, 2, 0);
        /// <summary>
        /// Background counter; each time it reaches bgTimeMax (two minutes) Draw crossfades to the
        /// next of the seven backgrounds.
        /// </summary>
        TimeSpan bgTimeCount = TimeSpan.Zero;

        enum PlayerKeyboardIndex
        {
            Player1 = 0,
            Player2 = 1,
            Player3 = 2,
            Player4 = 3,
            Null = 5
        }

        SpriteFont smFont;
        SpriteFont lgFont;

        bool fadeBackground = false;

        int frameCount = 0;
        int bgPrevIndex;
        int bgCurrIndex = 0;

        float fps;

        string msgGameOver = "Game Over";
        string msgPaused = "Paused";
        string msgReconnectCtrl = "Please reconnect gamepad!";
        string msgSigningIn = "Type Name";
        string msgSignBackIn = "Press A to quit or sign back in!";

        /// <summary>
        /// These fixed sizes are subtracted from the screen centre to place the large and small
        /// fixed messages.
        /// </summary>
        Vector2 sizeOfGameOver = new Vector2(233, 60);
        Vector2 sizeOfPaused = new Vector2(156, 60);
        Vector2 sizeOfReconnCtrl = new Vector2(169, 60);
        Vector2 sizeOfSigningIn = new Vector2(145, 60);
        Vector2 posMessage = Vector2.Zero;

        /// <summary>
        /// RGBA tints for the background crossfade; fadeOut dims the previous image to zero while
        /// fadeIn's alpha rises to one.
        /// </summary>
        Vector4 fadeOut = Color.White.ToVector4();
        Vector4 fadeIn = Color.White.ToVector4();

        Texture2D backgroundHUD;
        Texture2D[] backgrounds = new Texture2D[7];

        bool gameOver = false;
        bool gameStarted = false;

        /// <summary>
        /// One minute of play allowed in trial mode; it only counts down while unpaused and is
        /// restored by RestartGame.
        /// </summary>
        TimeSpan trialModeTimer = new TimeSpan(0,1,0);

        ParticleUpdateAsync particleUpdateThread;
        ProjectileUpdateAsync projectileUpdateThread;
        EnemyUpdateAsync enemyUpdateThread;
        BetterCollisionUpdateAsync betterCollisionUpdateThread;

        /// <summary>
        /// Player index of the latest sign-out; a later sign-out replaces it, so only one quitter
        /// is tracked at a time.
        /// </summary>
        int IndexOfQuitter;
        TimeSpan gameOverTimer = TimeSpan.Zero;

        bool[] isSignedIn = new bool[4];
        bool[] wasSignedIn = new bool[4];

        InputText inputText = new InputText();
        string name = "";

        /// <summary>
        /// While true, Escape and Back are ignored and the Paused banner is hidden so the name
        /// prompt can show.
        /// </summary>
        bool signingIn = false;
        int signingPlayer = -1;

        Vector3 lightPosition = new Vector3(-20, 20, -20);
        /// <summary>
        /// Cycling colour for the HP text of a player under 10 HP.
        /// </summary>
        Vector3 msgColor = Vector3.One;

        /// <summary>
        /// Expects GameManager.spriteBatch and GameManager.device to be set; DataMgr's arrays are
        /// filled before EntityActivationMgr, WaveManagement and the async updaters are set up.
        /// </summary>
        public void Begin()
        {
            spriteBatch = GameManager.spriteBatch;
            device = GameManager.device;
            ds.DepthBufferEnable = true;
            ds.StencilEnable = true;
            device.DepthStencilState = ds;

            // Applied to the device only while arena mesh 2 (the coloured grid) is drawn.
            samplerState.Filter = TextureFilter.Anisotropic;
            samplerState.MaxAnisotropy = 8;

            // Starts at the same position and look-at as the menu camera fields, so the first menu
            // frames do not jump.
            camera = new Camera(device.DisplayMode.AspectRatio);
            camera.Position = new Vector3(0, 30, 72);
            camera.LookAt = new Vector3(0, 0, 18);

            projectile = new Quad(device, AssetManager.GetImage("projectileLong"));
            projectile.Scale = new Vector3(1.2f, 1.5f, 1f);
            projectile.Rotation = new Vector3(MathHelper.PiOver2, 0, 0);
            projectile.effect.LightingEnabled = false;

            // One quad shared by all quad-based emitter draws; Draw sets its colour and scale just
            // before each use.
            particle = new Quad(device, 8, 1);
            particle.effect.LightingEnabled = false;


            models = new Model[14];
            models[0] = AssetManager.GetModel("player1");
            models[1] = AssetManager.GetModel("player2");
            models[2] = AssetManager.GetModel("player3");
            models[3] = AssetManager.GetModel("player4");
            models[4] = AssetManager.GetModel("enemy1");
            models[5] = AssetManager.GetModel("enemy2");
            models[6] = AssetManager.GetModel("enemy3");
            models[7] = AssetManager.GetModel("enemy4");
            models[8] = AssetManager.GetModel("enemy5");
            models[9] = AssetManager.GetModel("arena");
            models[10] = AssetManager.GetModel("projectileWhite");

            // Reused by every instanced draw of models[10], so the transforms are copied once here
            // rather than per frame.
            instanceBones = new Matrix[models[10].Bones.Count];
            models[10].CopyAbsoluteBoneTransformsTo(instanceBones);

            backgroundHUD = AssetManager.GetImage("pixel40");
            // Loads "bg0" to "bg6", one per backgrounds slot.
            for (int i = 0; i < backgrounds.Length; i++)
            {
                backgrounds[i] = AssetManager.GetImage("bg" + i);
            }

            smFont = AssetManager.GetFont("Motorwerk20");
            lgFont = AssetManager.GetFont("Motorwerk72");

            int playerStorageIndex;

            // Copies each signed-in gamertag into the name slot for its PlayerIndex; clearing with
            // Length = 0 reuses the existing StringBuilder.
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                playerStorageIndex = (int)signedInGamer.PlayerIndex;
                DataMgr.PlayerNames[playerStorageIndex].Length = 0;
                DataMgr.PlayerNames[playerStorageIndex].Append(signedInGamer.Gamertag);
            }

            // From here on, sign-in and sign-out events can change the pause and sign-out state
            // between frames.
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            // Prefixes of 4, 7 and 8 characters, which drawPlayerHUD relies on when it truncates
            // the builders.
            hpStrBuilder.Append("HP: ");
            scoreStrBuilder.Append("Score: ");
            energyStrBuilder.Append("Energy: ");
            Mouse.SetPosition(Definitions.ScreenWidth / 2, Definitions.ScreenHeight / 2);
            initializeData();

            EntityActivationMgr.Initialize();
            WaveManagement.Initialize();

            projectileUpdateThread = new ProjectileUpdateAsync();
            enemyUpdateThread = new EnemyUpdateAsync();
            particleUpdateThread = new ParticleUpdateAsync();
            projectileUpdateThread.Initialize(5);
            enemyUpdateThread.Initialize(3);
            particleUpdateThread.Initialize(4);

            betterCollisionUpdateThread = new BetterCollisionUpdateAsync();
            betterCollisionUpdateThread.Initialize(1);
        }

        public void End()
        {
            // Stops rumble before the updaters are disposed, so no pad is left vibrating after
            // gameplay ends.
            Vibration.StopAllVibrations();
            projectile.Dispose();
            particleUpdateThread.Dispose();
            projectileUpdateThread.Dispose();
            enemyUpdateThread.Dispose();
            betterCollisionUpdateThread.Dispose();
        }

        /// <summary>
        /// Builds the fixed key layout: keys 0–3 are players, 4–903 the 900 projectiles, and from
        /// 904 one contiguous block per enemy type; bodyCount = 4 + MaxEnemies + 900 must therefore
        /// be at least 904 plus the sum of EnemyMaxCounts.
        /// </summary>
        void initializeData()
        {
            int i = 4;
            RigidBody body;
            int bodyCount = 4 + GameplayDefinitions.MaxEnemies + 800 + playerMaxHP;
            DataMgr.Entities = new Entity[bodyCount];
            DataMgr.Bodies = new RigidBody[bodyCount];
            DataMgr.Emitters = new LineExplosionEmitter[bodyCount];

            // Each player gets emitter style 0, starts at its spawn point, has mass 10 and loses
            // speed through damping 0.25.
            for (int p = 0; p < 4; p++) //fill out player emitter and body
            {
                DataMgr.Entities[p] = new PlayerEntity(p, p, 1, playerMaxHP, 3, 18, ActivationType.Player);
                DataMgr.Emitters[p] = GameplayDefinitions.GetLineExplosionEmitterStats(0);
                DataMgr.Bodies[p] = new RigidBody();
                DataMgr.Bodies[p].Position = GameplayDefinitions.GetPlayerStartPosition(p);
                DataMgr.Bodies[p].Mass = playerMass;
                DataMgr.Bodies[p].LinearDamping = 0.25f;
            }

            DataMgr.ProjectileKeys = new int[900];
            // p runs over the entity keys 4..903, and p − i is the matching projectile and
            // instance slot 0..899.
            for (int p = i; p < DataMgr.ProjectileKeys.Length + i; p++) // fill out projectile emitters and bodies
            {
                DataMgr.ProjectileKeys[p - i] = p;
                DataMgr.Entities[p] = new ProjectileEntity(p, 10, 3, 1, GameplayDefinitions.GetPlayerProjectileDmg(), 50, ActivationType.Projectile);

                // The last 100 slots, 804..903, are the enemies' (EntityActivationMgr's pools split
                // there), so they get the enemy projectile damage.
                if (p - i >= 800)
                {
                    DataMgr.Entities[p].ImpactDmg = GameplayDefinitions.GetEnemyProjectileDmg();
                }
                DataMgr.Emitters[p] = GameplayDefinitions.GetLineExplosionEmitterStats(3);
                body = new RigidBody();
                // A tiny mass compared with players (10) and enemies (their HP).
                body.Mass = 0.05f;
                DataMgr.Bodies[p] = body;

                instanceTransforms[p - 4] = new VertexInstanceWorldColorIndex(0, -1, 1.0f);
            }
            // Moves i to 904, the first enemy key.
            i += DataMgr.ProjectileKeys.Length;

            // Sized to the 900 instance slots and write-only, since the CPU only uploads to it.
            instanceVertexBuffer = new DynamicVertexBuffer(device, VertexInstanceWorldColorIndex.VertexDeclaration, instanceTransforms.Length, BufferUsage.WriteOnly);

            // One key array per enemy type d; type d's keys follow type d − 1's, e.g. with counts
            // {20, 10} type 0 uses 904–923 and type 1 uses 924–933.
            DataMgr.EnemyKeys = new int[GameplayDefinitions.EnemyMaxCounts.Length][];
            for (int d = 0; d < GameplayDefinitions.EnemyMaxCounts.Length; d++)
            {
                DataMgr.EnemyKeys[d] = new int[GameplayDefinitions.EnemyMaxCounts[d]];
                for (int p = i; p < GameplayDefinitions.EnemyMaxCounts[d] + i; p++) // fill out enemy emitters and bodies
                {
                    DataMgr.EnemyKeys[d][p - i] = p;
                    DataMgr.Entities[p] = GameplayDefinitions.GetEnemyStats(p, d);
                    // Enemy type 3 uses emitter style 2 and every other type uses style 1.
                    if (d == 3)
                        DataMgr.Emitters[p] = GameplayDefinitions.GetLineExplosionEmitterStats(2);
                    else
                        DataMgr.Emitters[p] = GameplayDefinitions.GetLineExplosionEmitterStats(1);

                    body = new RigidBody();
                    // Body mass equals the enemy's starting HP, so enemies with more HP resist
                    // pushes more.
                    body.Mass = DataMgr.Entities[p].HP;
                    body.LinearDamping = GameplayDefinitions.EnemyDamping;
                    DataMgr.Bodies[p] = body;
                }
                i += DataMgr.EnemyKeys[d].Length;
            }
        }

        /// <summary>
        /// Clears the session flags and timers, returns every pooled player, projectile and enemy
        /// to inert with its emitter reset, resets waves and activations, then plays menu music and
        /// switches state.
        /// </summary>
        public void RestartGame()
        {
            gameStarted = false;
            gameOver = false;
            gameOverTimer = TimeSpan.Zero;
            paused = false;
            GameManager.GameInProgress = false;

            trialModeTimer = new TimeSpan(0, 1, 0);

            // Parks the camera over the arena centre so the menu camera eases from a known spot.
            camera.LookAt = Vector3.Zero;
            camera.Position = new Vector3(0, 30, 60);
            DataMgr.NumActivePlayers = 0;
            // Players also go back to their start positions with zero velocity and zero score, and
            // their respawn timers are refilled.
            for (int p = 0; p < 4; p++) //fill out player emitter and body
            {
                DataMgr.Entities[p].State = DrawState.Inert;
                DataMgr.Emitters[p].ResetEmitter();
                DataMgr.Bodies[p].Velocity = Vector3.Zero;
                DataMgr.Bodies[p].Position = GameplayDefinitions.GetPlayerStartPosition(p);
                DataMgr.CurrentScores[p] = 0;
                DataMgr.PlayersDead[p] = false;
                playerTimers[p] = GameplayDefinitions.PlayerRespawnDelay;
            }

            foreach (int i in DataMgr.ProjectileKeys)
            {
                DataMgr.Emitters[i].ResetEmitter();
                DataMgr.Entities[i].State = DrawState.Inert;
            };

            // Clearing ProjectilesFired makes Draw skip the projectile pass until something is
            // fired again.
            activeProjectiles = null;
            DataMgr.ProjectilesFired = false;

            for (int e = 0; e < GameplayDefinitions.EnemyMaxCounts.Length; e++)
            {
                foreach (int i in DataMgr.EnemyKeys[e])
                {
                    DataMgr.Emitters[i].ResetEmitter();
                    DataMgr.Entities[i].State = DrawState.Inert;
                }
            }

            // WaveManagement.Reset and EntityActivationMgr.Initialize run after all entities are
            // inert, so no stale activation survives the restart.
            WaveManagement.Reset();
            EntityActivationMgr.Initialize();
            Input.GamePadDisconnected = false;
            SoundMgr.PlayMenuMusic();
            GameManager.SwitchState();
        }

        /// <summary>
        /// Only the player who signed out cancels the pending sign-out; their timer is refilled so
        /// it counts as a respawn delay again.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (playerSignedOut && IndexOfQuitter == (int)e.Gamer.PlayerIndex)
            {
                playerSignedOut = false;
                playerTimers[IndexOfQuitter] = GameplayDefinitions.PlayerRespawnDelay;
            }
        }

        /// <summary>
        /// Pauses and gives the quitter five seconds, counted down in Update even while paused,
        /// before playerConfirmSignOut removes them.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            paused = true;
            playerSignedOut = true;
            IndexOfQuitter = (int)e.Gamer.PlayerIndex;
            playerTimers[IndexOfQuitter] = new TimeSpan(0, 0, 5);
        }

        /// <summary>
        /// Input is read first, even before a player has joined, so the menu and join keys work
        /// from the first frame.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            updatePlayerInput();

            if (gameStarted)
            {
                // In trial mode the clock only runs while unpaused; when it runs out, the
                // marketplace opens for the first signed-in, non-guest Live player who is active,
                // and the game pauses.
                if (Guide.IsTrialMode && !paused)
                {
                    trialModeTimer = trialModeTimer.Subtract(gameTime.ElapsedGameTime);

                    if (trialModeTimer.TotalSeconds <= 0)
                    {
                        foreach (SignedInGamer player in Gamer.SignedInGamers)
                        {
                            if (!player.IsGuest && player.IsSignedInToLive && DataMgr.ActivePlayers[(int)player.PlayerIndex])
                            {
                                Guide.ShowMarketplace(player.PlayerIndex);
                                break;
                            }
                        }
                        paused = true;
                    }
                }

                // Once the marketplace Guide is closed and the trial time is spent, the session
                // restarts and this frame ends.
                if (Guide.IsTrialMode && !Guide.IsVisible && trialModeTimer.TotalSeconds <= 0)
                {
                    RestartGame();
                    return;
                }

                if (!paused && gameOver == false)
                {
                    // Waves and queued activations are processed before the async updates start,
                    // so those updates see this frame's spawns.
                    WaveManagement.Update(gameTime);
                    EntityActivationMgr.ProcessActivationReports();

                    projectileUpdateThread.BeginUpdateAsync(gameTime);
                    enemyUpdateThread.BeginUpdateAsync(gameTime);
                    particleUpdateThread.BeginUpdateAsync(gameTime);

                    // Seeds the framing rectangle around the current look-at with a 5-unit margin,
                    // 7 towards +Z; e.g. look-at at the origin and one player at (20, 0, 10) gives
                    // X −5..20 and Z −5..10.
                    minX = camera.LookAt.X - 5;
                    maxX = camera.LookAt.X + 5;
                    minZ = camera.LookAt.Z - 5;
                    maxZ = camera.LookAt.Z + 7;

                    for (int i = 0; i < 4; i++)
                    {
                        // Players move, attack and integrate on the main thread while projectiles,
                        // enemies and particles update asynchronously.
                        if (DataMgr.Entities[i].State == DrawState.Active)
                        {
                            DataMgr.Entities[i].Move(gameTime);
                            DataMgr.Entities[i].Attack(gameTime);
                            DataMgr.Bodies[i].Integrate((float)gameTime.ElapsedGameTime.TotalSeconds);

                            // Keeps the framing rectangle inside ±42, so the camera never centres
                            // beyond that range even if a body does.
                            float arenaDimensions = 42;

                            minX = MathHelper.Min(DataMgr.Bodies[i].Position.X - 0, minX);
                            minZ = MathHelper.Min(DataMgr.Bodies[i].Position.Z - 0, minZ);
                            maxX = MathHelper.Max(DataMgr.Bodies[i].Position.X + 0, maxX);
                            maxZ = MathHelper.Max(DataMgr.Bodies[i].Position.Z + 0, maxZ);

                            minX = MathHelper.Clamp(minX, -arenaDimensions, arenaDimensions);
                            minZ = MathHelper.Clamp(minZ, -arenaDimensions, arenaDimensions);
                            maxX = MathHelper.Clamp(maxX, -arenaDimensions, arenaDimensions);
                            maxZ = MathHelper.Clamp(maxZ, -arenaDimensions, arenaDimensions);
                        }
                        else if (DataMgr.PlayersDead[i])
                        {
                            playerTimers[i] -= gameTime.ElapsedGameTime;
                            if (playerTimers[i] <= TimeSpan.Zero)
                            {
                                DataMgr.PlayersDead[i] = false;
                                playerTimers[i] = GameplayDefinitions.PlayerRespawnDelay;
                            }
                        }
                    }

                    // Camera speed:
                    float speed = playerMass;
                    // Eases the look-at towards the rectangle's centre, keeping its height; with
                    // speed 10 at 60 fps each frame covers about a sixth of the gap.
                    camera.LookAt = Vector3.Lerp(camera.LookAt, new Vector3(maxX - (maxX - minX) * 0.5f,
                        camera.LookAt.Y, maxZ - (maxZ - minZ) * 0.5f), (float)gameTime.ElapsedGameTime.TotalSeconds * speed);

                    cameraDirection = new Vector3(0, -1, -0.6f);

                    if (DataMgr.NumActivePlayers > 1)
                    {
                        // xMax is 71·√2 − 5 ≈ 95.4, and xMapped reduces to xCurrent / xMax; a
                        // spread diagonal of 47.7 gives 0.5 and a distance of 83, while the widest
                        // clamped spread (≈118.8) gives ≈1.245 and, as Lerp does not clamp, about
                        // 123.
                        float xMax = Vector2.Distance(new Vector2(0.5f, 0.5f), new Vector2(71.5f, 71.5f)) - 5;
                        float xCurrent = Vector2.Distance(new Vector2(minX, minZ), new Vector2(maxX, maxZ));
                        float xMapped = camMaxDistance / xMax * xCurrent / camMaxDistance;

                        camera.Position = Vector3.Lerp(camera.Position, camera.LookAt - cameraDirection * MathHelper.Lerp(camMinDistance,
                            camMaxDistance, xMapped), (float)gameTime.ElapsedGameTime.TotalSeconds * speed);
                    }
                    else
                    {
                        // With one player the camera stays at the minimum distance and follows 1.5
                        // times faster.
                        camera.Position = Vector3.Lerp(camera.Position, camera.LookAt - cameraDirection * camMinDistance,
                            (float)gameTime.ElapsedGameTime.TotalSeconds * speed * 1.5f);
                    }

                    // Collision starts only after the projectile and enemy updates have been
                    // ended, and it is ended right away, before the particle update is ended.
                    projectileUpdateThread.EndUpdateAsync();
                    enemyUpdateThread.EndUpdateAsync();

                    betterCollisionUpdateThread.BeginUpdateAsync(gameTime);
                    betterCollisionUpdateThread.EndUpdateAsync();

                    particleUpdateThread.EndUpdateAsync();

                    SoundMgr.UpdateListenerPosition(camera.lookAt);
                }

                else
                {
                    minX = camera.LookAt.X - 5;
                    maxX = camera.LookAt.X + 5;
                    minZ = camera.LookAt.Z - 5;
                    maxZ = camera.LookAt.Z + 5;

                    for (int i = 0; i < 4; i++)
                    {
                        if (DataMgr.Entities[i].State == DrawState.Active)
                        {
                            float arenaDimensions = 42;

                            minX = MathHelper.Min(DataMgr.Bodies[i].Position.X - 0, minX);
                            minZ = MathHelper.Min(DataMgr.Bodies[i].Position.Z - 0, minZ);
                            maxX = MathHelper.Max(DataMgr.Bodies[i].Position.X + 0, maxX);
                            maxZ = MathHelper.Max(DataMgr.Bodies[i].Position.Z + 0, maxZ);

                            minX = MathHelper.Clamp(minX, -arenaDimensions, arenaDimensions);
                            minZ = MathHelper.Clamp(minZ, -arenaDimensions, arenaDimensions);
                            maxX = MathHelper.Clamp(maxX, -arenaDimensions, arenaDimensions);
                            maxZ = MathHelper.Clamp(maxZ, -arenaDimensions, arenaDimensions);
                        }
                    }

                    // Camera speed:
                    float speed = 3.5f;
                    camera.LookAt = Vector3.Lerp(camera.LookAt, new Vector3(maxX - (maxX - minX) * 0.5f,
                        camera.LookAt.Y, maxZ - (maxZ - minZ) * 0.5f), (float)gameTime.ElapsedGameTime.TotalSeconds * speed);

                    cameraDirection = new Vector3(0, -1, -0.6f);

                    if (DataMgr.NumActivePlayers > 1)
                    {
                        float xMax = Vector2.Distance(new Vector2(0.5f, 0.5f), new Vector2(71.5f, 71.5f)) - 5;
                        float xCurrent = Vector2.Distance(new Vector2(minX, minZ), new Vector2(maxX, maxZ));
                        float xMapped = camMaxDistance / xMax * xCurrent / camMaxDistance;
                        camera.Position = Vector3.Lerp(camera.Position, camera.LookAt - cameraDirection * MathHelper.Lerp(camMinDistance,
                            camMaxDistance, xMapped), (float)gameTime.ElapsedGameTime.TotalSeconds * speed);
                    }

                    else
                    {
                        camera.Position = Vector3.Lerp(camera.Position, camera.LookAt - cameraDirection * camMinDistance,
                            (float)gameTime.ElapsedGameTime.TotalSeconds * speed);
                    }
                }


                // Holds the Game Over banner until the accumulated TimeSpan's Seconds component
                // reaches 4, then restarts and resets the menu camera path.
                if (gameOver)
                {
                    gameOverTimer = gameOverTimer + gameTime.ElapsedGameTime;
                    if (gameOverTimer.Seconds >= 4f)
                    {
                        gameOverTimer = TimeSpan.Zero;
                        RestartGame();
                        menuCameraPosition = new Vector3(0, 30, 72);
                        menuCameraLookAt = new Vector3(0, 0, 18);
                        return;
                    }
                }

                // Runs whether or not the game is paused, so an unanswered sign-out is confirmed
                // automatically after five seconds.
                if (playerSignedOut)
                {
                    playerTimers[IndexOfQuitter] -= gameTime.ElapsedGameTime;
                    if (playerTimers[IndexOfQuitter] <= TimeSpan.Zero)
                    {
                        playerConfirmSignOut();
                    }
                }

                // Player explosions are updated here even when paused or over, so the final
                // explosions started below still animate.
                for (int i = 0; i < 4; i++)
                {
                    if (DataMgr.Emitters[i].Start)
                        DataMgr.Emitters[i].Update(gameTime);
                }

                // When no active player remains, scores are saved first, then any player explosion
                // still waiting in the activation queue is started directly, because ResetCount
                // drops the queue.
                if (DataMgr.NumActivePlayers < 1 && !gameOver)
                {
                    gameOver = true;

                    // save player scores for display later
                    Scores.SaveCurrentScores(); // save before activation manager reset

                    for (int i = 0; i < EntityActivationMgr.ActivationCount; i++)
                    {
                        if (EntityActivationMgr.Activations[i].ActivationType == ActivationType.ExplosionEmitter)
                        {
                            ActivationReport explode = EntityActivationMgr.Activations[i];
                            if (explode.Index < 4) // is a player?
                            {
                                DataMgr.Emitters[explode.Index].Position = DataMgr.Bodies[explode.Index].Position;
                                DataMgr.Emitters[explode.Index].Start = true;
                            }
                        }
                    }
                    EntityActivationMgr.ResetCount();
                }
            }
            // Rumble is updated every frame, including before the game starts and while paused.
            Vibration.Update(gameTime);
        }

        /// <summary>
        /// Draws the scene in layers: backgrounds, arena, players, enemies with their explosions,
        /// and the instanced projectiles inside optional bloom, then the HUD outside it.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // Averages frames over a window that resets once the Seconds component exceeds 1, that
            // is after two whole seconds.
            elapsedFrameTime += gameTime.ElapsedGameTime;
            frameCount++;
            fps = frameCount / (float)elapsedFrameTime.TotalSeconds;
            if (elapsedFrameTime.Seconds > 1)
            {
                elapsedFrameTime = TimeSpan.Zero;
                frameCount = 0;
            }

            bool BloomEffect = false;
            if (Definitions.BloomEffect)
                BloomEffect = true;

            device.DepthStencilState = ds;
            device.BlendState = BlendState.AlphaBlend;

            camera.Update();
            projection = camera.ProjectionMatrix;
            view = camera.ViewMatrix;

            // backbuffer
            if (BloomEffect)
                BloomManager.BeginBloom(bloomSettings);

            bgTimeCount += gameTime.ElapsedGameTime;

            // Every two minutes the index advances and a crossfade starts; the index wraps to 0
            // only below, after 6 has become 7.
            if (bgTimeCount >= bgTimeMax)
            {
                bgTimeCount = TimeSpan.Zero;
                fadeBackground = true;
                bgPrevIndex = bgCurrIndex;
                bgCurrIndex++;
            }

            // fadeOut's alpha and RGB fall by one per second and fadeIn's alpha is its complement;
            // after 0.25 s fadeOut is (0.75, 0.75, 0.75, 0.75) and fadeIn's alpha is 0.25, and
            // once fadeOut drops below zero both return to white.
            if (fadeBackground)
            {
                fadeIn.W = 0;
                if (fadeOut.W >= 0)
                {
                    fadeOut.W -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    fadeOut.X = fadeOut.W;
                    fadeOut.Y = fadeOut.W;
                    fadeOut.Z = fadeOut.W;
                    fadeIn.W = 1 - fadeOut.W;
                }
                else
                {
                    fadeBackground = false;
                    fadeOut = Vector4.One;
                    fadeIn = Vector4.One;
                }
            }

            if (bgCurrIndex >= backgrounds.Length)
                bgCurrIndex = 0;

            spriteBatch.Begin();
            // The new background goes first and the fading previous one is drawn over it.
            spriteBatch.Draw(backgrounds[bgCurrIndex], new Rectangle(0, 0, Definitions.ScreenWidth, Definitions.ScreenHeight), new Color(fadeIn));

            if (fadeBackground)
                spriteBatch.Draw(backgrounds[bgPrevIndex], new Rectangle(0, 0, Definitions.ScreenWidth, Definitions.ScreenHeight), new Color(fadeOut));

            spriteBatch.End();

            Vector3 modelPosition = Vector3.Zero;
            Matrix world = Matrix.Identity;

            if (!paused && !gameOver)
            {
                arenaAngleY += MathHelper.ToRadians(3 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                if (arenaAngleY > MathHelper.TwoPi)
                {
                    arenaAngleY -= MathHelper.TwoPi;
                }
                arenaRotationMatrix = Matrix.CreateRotationY(arenaAngleY);
            }
            // The arena is scaled by 45 and turned by the last computed rotation, which stays
            // fixed while paused.
            world = Matrix.Multiply(Matrix.CreateScale(45f), arenaRotationMatrix);

            device.DepthStencilState = ds;
            for (int i = 0; i < models[9].Meshes.Count; i++)
            {
                // Mesh 2 gets the cycling grid colour and the anisotropic sampler; every mesh gets
                // default per-pixel lighting.
                if (i == 2)
                {
                    foreach (BasicEffect effect in models[9].Meshes[i].Effects)
                    {
                        GraphicsLib3D.SimpleColorCycling(0.002f, ref gridColor);
                        effect.DiffuseColor = gridColor;
                        effect.EnableDefaultLighting();
                        effect.PreferPerPixelLighting = true;
                        device.SamplerStates[0] = samplerState;
                    }
                }
                else
                {
                    foreach (BasicEffect effect in models[9].Meshes[i].Effects)
                    {
                        effect.EnableDefaultLighting();
                        effect.PreferPerPixelLighting = true;
                    }
                }
            }
            models[9].Draw(world, view, projection);

            BasicEffect playerEffect = null;
            foreach (int playerKey in playerKeys)
            {
                if (DataMgr.Entities[playerKey].State == DrawState.Active)
                {
                    if (!paused && !GameManager.ShowMainMenu)
                        hoveringHeight[playerKey] = (float)System.Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4 + playerKey) * 0.5f;

                    modelPosition = DataMgr.Bodies[playerKey].Position + new Vector3(0, hoveringHeight[playerKey], 0);
                    world = Matrix.CreateRotationY(DataMgr.Entities[playerKey].YRotation) * Matrix.CreateTranslation(modelPosition);
                    playerEffect = (BasicEffect)models[playerKey].Meshes[0].Effects[0];
                    // Brightness follows HP: 100 HP gives the full player colour, 50 HP half of
                    // it, and 0 HP black.
                    playerEffect.DiffuseColor = DataMgr.PlayerColors[playerKey] * DataMgr.Entities[playerKey].HP * 0.01f;
                    models[playerKey].Draw(world, view, projection);
                }

                // A player's explosion is drawn whenever its emitter runs, whatever the player's
                // state.
                if (DataMgr.Emitters[playerKey].Start)
                {
                    particle.DiffuseColor = colors[playerKey];
                    particle.Scale = emitterScales[0];
                    DataMgr.Emitters[playerKey].Draw(gameTime, ref particle, ref view, ref projection);
                }
            }

            for (int i = 0; i < GameplayDefinitions.EnemyMaxCounts.Length; i++)
            {
                foreach (int eKey in DataMgr.EnemyKeys[i])
                {
                    if (DataMgr.Entities[eKey].State == DrawState.Active)
                    {
                        world = Matrix.CreateRotationY(DataMgr.Entities[eKey].YRotation) * Matrix.CreateTranslation(DataMgr.Bodies[eKey].Position);
                        // Lighting is switched on for each enemy model just before it is drawn,
                        // since the same models are shared by every enemy of a type.
                        foreach (ModelMesh mesh in models[DataMgr.Entities[eKey].ModelIndex].Meshes)
                        {
                            foreach (BasicEffect effect in mesh.Effects)
                            {
                                effect.EnableDefaultLighting();
                                effect.PreferPerPixelLighting = true;
                            }
                        }
                        models[DataMgr.Entities[eKey].ModelIndex].Draw(world, view, projection);
                    }
                    else
                    {
                        if (DataMgr.Emitters[eKey].Start)
                        {
                            particle.DiffuseColor = colors[DataMgr.Entities[eKey].ModelIndex];

                            // Enemies with ModelIndex 7 or 8 get the larger explosion scale.
                            if (DataMgr.Entities[eKey].ModelIndex == 7 || DataMgr.Entities[eKey].ModelIndex == 8)
                                particle.Scale = emitterScales[2];
                            else
                                particle.Scale = emitterScales[1];

                            DataMgr.Emitters[eKey].Draw(ref view, ref projection, models[10], instanceBones);
                            DataMgr.Emitters[eKey].ColorIndex = DataMgr.Entities[eKey].ModelIndex;
                        }
                    }
                }
            }

            // Projectiles are skipped entirely until something has been fired since the last
            // restart.
            if (DataMgr.ProjectilesFired)
            {
                foreach (int i in DataMgr.ProjectileKeys)
                {
                    if (DataMgr.Entities[i].State == DrawState.Active)
                    {
                        // Instance slot i − 4 gets the projectile's world matrix from its rotation
                        // and body position.
                        instanceTransforms[i - 4].World = Matrix.CreateRotationY(DataMgr.Entities[i].YRotation) * Matrix.CreateTranslation(DataMgr.Bodies[i].Position);

                        // Maps the firing model to a colour slot: ModelIndex 5 uses slot 1, 8 uses
                        // slot 3, and any other uses its ModelIndex.
                        if (DataMgr.Entities[i].ModelIndex == 5)
                            instanceTransforms[i - 4].ColorIndex = 1.0f;
                        else if (DataMgr.Entities[i].ModelIndex == 8)
                            instanceTransforms[i - 4].ColorIndex = 3.0f;
                        else
                            instanceTransforms[i - 4].ColorIndex = DataMgr.Entities[i].ModelIndex;

                        instanceTransforms[i - 4].DrawBool = 1.0f;
                    }
                    else
                    {
                        // Only inert projectiles are hidden; a projectile in any other non-active
                        // state keeps its last DrawBool.
                        if (DataMgr.Entities[i].State == DrawState.Inert)
                            instanceTransforms[i - 4].DrawBool = -1.0f;

                        if (DataMgr.Emitters[i].Start)
                        {
                            particle.DiffuseColor = colors[DataMgr.Entities[i].ModelIndex];
                            particle.Scale = emitterScales[3];
                            DataMgr.Emitters[i].Draw(gameTime, ref particle, ref view, ref projection);
                            DataMgr.Emitters[i].Draw(ref view, ref projection, models[10], instanceBones);
                        }
                    }
                }
                // One instanced draw covers all 900 slots after the impact explosions.
                DrawModelHardwareInstancing(InstancingTechnique.NoShading, models[10], instanceBones, instanceTransforms, ref view, ref projection);
            }
            if (BloomEffect)
                BloomManager.EndBloom();

            // The HUD is drawn only outside the main menu, in its own SpriteBatch pass after
            // bloom.
            if (!GameManager.ShowMainMenu)
            {
                spriteBatch.Begin();
                drawPlayerHUD();

                // The Paused banner wins over Game Over, and neither shows while a player is
                // entering a name.
                if (paused && !signingIn)
                {
                    posMessage.X = Definitions.ScreenWidth / 2 - sizeOfPaused.X;
                    posMessage.Y = Definitions.ScreenHeight / 2 - sizeOfPaused.Y;
                    spriteBatch.DrawString(lgFont, msgPaused, posMessage - new Vector2(2, 2), Color.Black);
                    spriteBatch.DrawString(lgFont, msgPaused, posMessage, Color.Blue);
                }
                else if (gameOver)
                {
                    posMessage.X = Definitions.ScreenWidth / 2 - sizeOfGameOver.X;
                    posMessage.Y = Definitions.ScreenHeight / 2 - sizeOfGameOver.Y;
                    spriteBatch.DrawString(lgFont, msgGameOver, posMessage - new Vector2(2, 2), Color.Black);
                    spriteBatch.DrawString(lgFont, msgGameOver, posMessage, Color.Blue);
                }

                if (playerSignedOut)
                {
                    // This message is measured every frame and centred horizontally, 50 pixels
                    // below the middle.
                    posMessage.X = Definitions.ScreenWidth / 2 - smFont.MeasureString(msgSignBackIn).X / 2;
                    posMessage.Y = Definitions.ScreenHeight / 2 - smFont.MeasureString(msgSignBackIn).Y + 50;
                    spriteBatch.DrawString(smFont, msgSignBackIn, posMessage - new Vector2(2, 2), Color.Black);
                    spriteBatch.DrawString(smFont, msgSignBackIn, posMessage, Color.Yellow);
                }

                // Pause is forced here in Draw for as long as a gamepad is reported disconnected,
                // so unpausing has no effect until it is reconnected.
                if (Input.GamePadDisconnected)
                {
                    paused = true;
                    posMessage.X = Definitions.ScreenWidth / 2 - sizeOfReconnCtrl.X;
                    posMessage.Y = Definitions.ScreenHeight / 2 - sizeOfReconnCtrl.Y;
                    spriteBatch.DrawString(smFont, msgReconnectCtrl, posMessage - new Vector2(2, 2), Color.Black);
                    spriteBatch.DrawString(smFont, msgReconnectCtrl, posMessage, Color.Blue);
                }

                // In trial mode the remaining seconds are shown with two decimals at a fixed spot.
                if (Guide.IsTrialMode)
                    spriteBatch.DrawString(smFont, trialModeTimer.TotalSeconds.ToString("f2"), new Vector2(100, 400), Color.White);

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Handles leaving to the menu, pausing, joining and confirming a sign-out; its returns end
        /// only this method, not Update.
        /// </summary>
        void updatePlayerInput()
        {
            // Escape pauses, then restarts if the game is over or else switches to the menu, and
            // resets the menu camera path.
            if (Input.KeyPR(Keys.Escape) && !signingIn)
            {
                paused = true;

                if (gameOver)
                {
                    RestartGame();
                }
                else
                {
                    GameManager.SwitchState();
                }

                menuCameraPosition = new Vector3(0, 30, 72);
                menuCameraLookAt = new Vector3(0, 0, 18);

                return;
            }

            foreach (int p in playerKeys)
            {
                // Before any player joins, every pad may press Back; afterwards only players
                // listed as signed in by Input can.
                if (!gameStarted || Input.SignedInPlayers[p])
                {
                    if (Input.ButtonRP(p, Buttons.Back) && !signingIn)
                    {
                        paused = true;

                        // RestartGame switches to the menu itself.
                        if (gameOver)
                        {
                            paused = false;
                            GameManager.GameInProgress = false;
                            RestartGame();
                            SoundMgr.PlayMenuMusic();
                        }
                        else
                        {
                            GameManager.SwitchState();
                        }

                        menuCameraPosition = new Vector3(0, 30, 72);
                        menuCameraLookAt = new Vector3(0, 0, 18);

                        return;
                    }
                }
            }

            // Pause Player Input
            if (!gameOver)
            {
                // Space or any signed-in gamer's Start toggles pause; the break keeps two pads
                // pressing Start in the same frame from cancelling each other.
                if (Input.KeyPR(Keys.Space) && !ctrlDisconnect)
                    paused = !paused;

                foreach (SignedInGamer player in Gamer.SignedInGamers)
                {
                    if (Input.Start((int)player.PlayerIndex) && !ctrlDisconnect)
                    {
                        paused = !paused;
                        break;
                    }
                }

                // Enter the game
                foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
                {
                    int p = (int)signedInGamer.PlayerIndex;

                    isSignedIn[p] = true;

                    if (DataMgr.Entities[p].State == DrawState.Inert && !DataMgr.PlayersDead[p])
                    {
                        DataMgr.PlayerNames[p].Length = 0;
                        DataMgr.PlayerNames[p].Append(signedInGamer.Gamertag);

                        if (Input.GetCurrGPS(p).IsConnected && Input.ButtonRP(p, Buttons.A))
                        {
                            // The count and flag change at once, but the player entity is only
                            // queued for activation with EntityActivationMgr here.
                            gameStarted = true;
                            DataMgr.NumActivePlayers++;
                            DataMgr.ActivePlayers[(int)signedInGamer.PlayerIndex] = true;

                            EntityActivationMgr.ReportActivation(p, p, ActivationType.Player);

                            // Every join after the first raises the wave difficulty once.
                            if (DataMgr.NumActivePlayers > 1)
                            {
                                WaveManagement.IncreaseDifficulty();
                            }
                        }
                    }
                }

                // The quitter can confirm leaving with A before their five seconds run out.
                if (playerSignedOut && Input.ButtonPR(IndexOfQuitter, Buttons.A))
                {
                    playerConfirmSignOut();
                }
            }
        }

        /// <summary>
        /// Removes the quitter from play and banks their score under their name before the slot is
        /// relabelled for the next sign-in.
        /// </summary>
        void playerConfirmSignOut()
        {
            playerSignedOut = false;
            // Only a player in play is counted among the active players.
            if (DataMgr.Entities[IndexOfQuitter].State == DrawState.Active)
                DataMgr.NumActivePlayers--;
            DataMgr.Entities[IndexOfQuitter].Deactivate();
            DataMgr.PlayersDead[IndexOfQuitter] = false;
            playerTimers[IndexOfQuitter] = GameplayDefinitions.PlayerRespawnDelay;

            // Must run before the name is overwritten, or the score would be stored under "Sign
            // In".
            Scores.AddScore(DataMgr.PlayerNames[IndexOfQuitter].ToString(), DataMgr.CurrentScores[IndexOfQuitter]);
            DataMgr.PlayerNames[IndexOfQuitter].Length = 0;
            DataMgr.PlayerNames[IndexOfQuitter].Append("Sign In");
        }

        /// <summary>
        /// Draws every instance of the model with hardware instancing,
        /// one draw call per mesh part.
        /// </summary>
        void DrawModelHardwareInstancing(InstancingTechnique technique, Model model, Matrix[] modelBones,
                VertexInstanceWorldColorIndex[] instances, ref Matrix view, ref Matrix projection)
        {
            // The caller checks ProjectilesFired too; here it also keeps the buffer from being
            // filled when nothing was fired.
            if (DataMgr.ProjectilesFired == false)
                return;

            // If there aren't any instances, have nothing to do.
            if (instances.Length == 0)
                return;

            // Copy the current data from each instance into the instance vertex buffer.
            instanceVertexBuffer.SetData(instances, 0, instances.Length, SetDataOptions.Discard);

            // Draw each mesh of the model.
            foreach (ModelMesh mesh in model.Meshes)
            {
                // Pull indexing data from each meshpart.
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // Tell the GPU to read from both the part's vertex buffer, and also
                    // the instance buffer.
                    device.SetVertexBuffers(
                        new VertexBufferBinding(part.VertexBuffer, part.VertexOffset, 0),
                        new VertexBufferBinding(instanceVertexBuffer, 0, 1));

                    device.Indices = part.IndexBuffer;

                    device.BlendState = BlendState.AlphaBlend;

                    // Set up the instance rendering effect.
                    Effect effect = part.Effect;
                    // The effect must contain a technique named exactly like the enum value.
                    effect.CurrentTechnique = effect.Techniques[technique.ToString()];

                    // Set shader model matrix to use per-bone transforms
                    effect.Parameters["World"].SetValue(modelBones[mesh.ParentBone.Index]);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);

                    // Draw all the instance copies in a single call.
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        device.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0,
                            part.NumVertices, part.StartIndex, part.PrimitiveCount, instances.Length);
                    }
                }
            }

            // Reset the GPU device state.
            device.Indices = null;
            // Unbinding the instance stream and indices keeps them from leaking into SpriteBatch
            // or the ordinary model draws that follow.
            device.SetVertexBuffers(null);
        }

        /// <summary>
        /// Draws four HUD columns inside the title-safe area, each text drawn twice: a black shadow
        /// offset by 2 pixels, then the coloured text.
        /// </summary>
        void drawPlayerHUD()
        {
            #region Safe Zone
            int xOffset = 10;
            int yTop = 0;
            int xWidth = Definitions.ScreenWidth;

            yTop = Definitions.TitleSafeY;
            xWidth = Definitions.TitleSafeWidth;
            #endregion

            Color csColor = Color.Blue;

            GraphicsLib3D.SimpleColorCycling(0.5f, ref tempLowEnergyColor);

            for (int i = 0; i < 4; i++)
            {
                // Columns start at 10, 25%, 55% and 80% of the safe width plus TitleSafeX; with a
                // safe width of 1280 the third starts at 704 + TitleSafeX.
                if (i == 1)
                {
                    xOffset = (int)(xWidth * 0.25f);
                    csColor = new Color(0, 255, 0);
                }
                else if (i == 2)
                {
                    xOffset = (int)(xWidth * 0.55f);
                    csColor = Color.Red;
                }
                else if (i == 3)
                {
                    xOffset = (int)(xWidth * 0.8f);
                    csColor = new Color(200, 0, 200);
                }

                xOffset += Definitions.TitleSafeX;

                spriteBatch.DrawString(smFont, DataMgr.PlayerNames[i], new Vector2(xOffset - 2, yTop), Color.Black);
                spriteBatch.DrawString(smFont, DataMgr.PlayerNames[i], new Vector2(xOffset, yTop + 2), csColor);

                if (DataMgr.Entities[i].State == DrawState.Active)
                {
                    // Cuts the builder back to "HP: " before appending the current HP.
                    hpStrBuilder.Length = 4;
                    Extensions.IntToString(hpStrBuilder, DataMgr.Entities[i].HP);

                    spriteBatch.DrawString(smFont, hpStrBuilder, new Vector2(xOffset - 2, yTop + 20), Color.Black);

                    // Below 10 HP the text cycles colour, and since csColor is reused, the score
                    // and energy lines of that player cycle too.
                    if (DataMgr.Entities[i].HP < 10)
                    {
                        //when the player HP is low, it will make the Text color for the HP to
                        //change constantly
                        GraphicsLib3D.SimpleColorCycling(0.2f, ref msgColor);
                        csColor = new Color(msgColor);
                    }

                    spriteBatch.DrawString(smFont, hpStrBuilder, new Vector2(xOffset, yTop + 22), csColor);

                    scoreStrBuilder.Length = 7;
                    Extensions.IntToString(scoreStrBuilder, DataMgr.CurrentScores[i]);

                    spriteBatch.DrawString(smFont, scoreStrBuilder, new Vector2(xOffset - 2, yTop + 40), Color.Black);
                    spriteBatch.DrawString(smFont, scoreStrBuilder, new Vector2(xOffset, yTop + 42), csColor);

                    energyStrBuilder.Length = 8;

                    // ExtraFloats[1] is read as energy: zero or less shows "0 %" in the cycling
                    // colour, and otherwise it is shown as value × 10 truncated, e.g. 1.57 gives
                    // 15.
                    float extraFloat = DataMgr.Entities[i].ExtraFloats[1];

                    if (extraFloat <= 0)
                    {
                        fontEnergyColor = new Color(tempLowEnergyColor);
                        energyStrBuilder.Append("0 %");
                        spriteBatch.DrawString(smFont, energyStrBuilder, new Vector2(xOffset - 2, yTop + 60), Color.Black);
                        spriteBatch.DrawString(smFont, energyStrBuilder, new Vector2(xOffset, yTop + 62), fontEnergyColor);
                    }
                    else
                    {
                        // Low but not empty energy is shown in gold.
                        if (extraFloat > 0 && extraFloat < 2)
                            fontEnergyColor = Color.Gold;
                        else
                            fontEnergyColor = csColor;

                        int curEnergy = (int)(extraFloat * playerMass);

                        Extensions.IntToString(energyStrBuilder, curEnergy);

                        spriteBatch.DrawString(smFont, energyStrBuilder, new Vector2(xOffset - 2, yTop + 60), Color.Black);
                        spriteBatch.DrawString(smFont, energyStrBuilder, new Vector2(xOffset, yTop + 62), fontEnergyColor);
                    }
                }

                // This shows the Seconds until respawn

                else if (DataMgr.PlayersDead[i])
                {
                    // Shows TimeSpan.Seconds, the whole-second part, so 2.9 seconds left reads
                    // "2".
                    spriteBatch.DrawString(smFont, playerTimers[i].Seconds.ToString(), new Vector2(xOffset - 2, yTop + 20), Color.Black);
                    spriteBatch.DrawString(smFont, playerTimers[i].Seconds.ToString(), new Vector2(xOffset, yTop + 22), csColor);
                }

                else if (signingIn && i == signingPlayer)
                {
                    csColor = new Color(tempLowEnergyColor);
                    spriteBatch.DrawString(smFont, msgSigningIn, new Vector2(xOffset - 2, yTop + 20), Color.Black);
                    spriteBatch.DrawString(smFont, msgSigningIn, new Vector2(xOffset, yTop + 22), csColor);
                }

                else if (Input.SignedInPlayers[i] && DataMgr.Entities[i].State == DrawState.Inert)
                {
                    if (Input.GetDevice(i) == InputDevice.Gamepad)
                    {
                        spriteBatch.DrawString(smFont, "Press A", new Vector2(xOffset - 2, yTop + 20), Color.Black);
                        spriteBatch.DrawString(smFont, "Press A", new Vector2(xOffset, yTop + 22), csColor);
                    }
                    else if (Input.GetDevice(i) == InputDevice.KeyboardMouse)
                    {
                        spriteBatch.DrawString(smFont, "Press Enter", new Vector2(xOffset - 2, yTop + 20), Color.Black);
                        spriteBatch.DrawString(smFont, "Press Enter", new Vector2(xOffset, yTop + 22), csColor);
                    }
                }

                // Default behavior
                // Tells players how to join game, and displays when players have joined, until game starts
                if (!gameStarted && Input.SignedInPlayers[i])
                {
                    csColor = new Color(tempLowEnergyColor);
                    if (Input.GetDevice(i) == InputDevice.Gamepad)
                    {
                        spriteBatch.DrawString(smFont, "Press A", new Vector2(xOffset - 2, yTop + 20), Color.Black);
                        spriteBatch.DrawString(smFont, "Press A", new Vector2(xOffset, yTop + 22), csColor);
                    }
                    else if (Input.GetDevice(i) == InputDevice.KeyboardMouse)
                    {
                        spriteBatch.DrawString(smFont, "Press Enter", new Vector2(xOffset - 2, yTop + 20), Color.Black);
                        spriteBatch.DrawString(smFont, "Press Enter", new Vector2(xOffset, yTop + 22), csColor);
                    }
                }

            }
        }

        /// <summary>
        /// Steers the camera while menus show: it orbits, moves towards the look-at by the right
        /// stick, and after a game has started follows one player chosen with the shoulder buttons.
        /// </summary>
        public void UpdateDuringMenus(GameTime gameTime)
        {
            float playerRightStickThumbstickY = 0;
            float playerRightStickThumbstickX = 0;

            for (int p = 0; p < 4; p++)
            {
                // Focus camera on player who tilts right stick the most
                if (playerRightStickThumbstickY < Input.GetCurrGPS(p).ThumbSticks.Right.Y)
                {
                    playerRightStickThumbstickY = Input.GetCurrGPS(p).ThumbSticks.Right.Y;
                }

                // focus camera on highest right thumbstickX value
                if (Math.Abs(playerRightStickThumbstickX) < Math.Abs(Input.GetCurrGPS(p).ThumbSticks.Right.X))
                {
                    playerRightStickThumbstickX = Input.GetCurrGPS(p).ThumbSticks.Right.X;
                }

                if (gameStarted)
                {
                    if (Input.GetCurrGPS(p).IsConnected)
                    {
                        // Left shoulder steps focus back, and right shoulder or an inert focused
                        // player steps it forward.
                        if (Input.ButtonRP(p, Buttons.LeftShoulder))
                        {
                            menuPlayerFocus--;
                        }
                        else if (Input.ButtonRP(p, Buttons.RightShoulder) ||
                            DataMgr.Entities[menuPlayerFocus].State == DrawState.Inert)
                        {
                            menuPlayerFocus++;
                        }

                        // Reached by decrementing from 0, which wraps the uint; focus then starts
                        // at 3 and steps down to the highest active player, ending at 0 if none of
                        // 3, 2 and 1 is active.
                        if (menuPlayerFocus >= 5) //circular, not overflow
                        {
                            menuPlayerFocus = 3;

                            for (int i = 0; i < 3; i++)
                            {
                                if (DataMgr.Entities[menuPlayerFocus].State == DrawState.Active)
                                    break;
                                else
                                    menuPlayerFocus--;
                            }
                        }
                        else if (menuPlayerFocus == 4 && menuPlayerFocus < 5) //cycle when reachnig the right-most corner
                        {
                            menuPlayerFocus = 0;
                        }
                    }
                }
            }

            // Caps the zoom at 0.8, so the camera stays at least a fifth of the way out from the
            // look-at.
            if (playerRightStickThumbstickY > .8f)
                playerRightStickThumbstickY = 0.8f;

            // Horizontal stick input is zeroed here, so the orbit always turns at the base 15
            // degrees per second.
            playerRightStickThumbstickX = 0; //Locked rotation for now

            if (gameStarted)
            {
                camera.LookAt = Vector3.Lerp(camera.LookAt, DataMgr.Bodies[menuPlayerFocus].Position,
                (float)gameTime.ElapsedGameTime.TotalSeconds * 3.5f);
            }
            else
            {
                camera.LookAt = Vector3.Lerp(camera.LookAt, menuCameraLookAt, (float)gameTime.ElapsedGameTime.TotalSeconds * 3.5f);
            }

            // Rotates the orbit position about the world Y axis through the origin by 15 degrees
            // per second.
            menuCameraPosition = Vector3.Transform(menuCameraPosition, Matrix.CreateRotationY(
                MathHelper.ToRadians((15f + playerRightStickThumbstickX) * (float)gameTime.ElapsedGameTime.TotalSeconds)));

            //move the camera toward the look-at point by the right stick's tilt
            finalMenuCameraPos = Vector3.Lerp(menuCameraPosition, camera.LookAt, playerRightStickThumbstickY);

            camera.Position = Vector3.Lerp(camera.Position, finalMenuCameraPos, (float)gameTime.ElapsedGameTime.TotalSeconds * 3.5f);
        }

        /// <summary>
        /// Places a point on a circle of radius 43 (arena 42 plus 1) at height 1, taking the angle
        /// in degrees from Rand between the wave spawn limits; 90 degrees gives about (0, 1, 43).
        /// </summary>
        void randomLocationOnArenaWall(ref Vector3 position)
        {
            float angle = MathHelper.ToRadians(Rand.Next(WaveManagement.SpawnPositionMin, WaveManagement.SpawnPositionMax));
            position.X = (float)Math.Cos(angle) * (42 + 1);
            position.Y = 1;
            position.Z = (float)Math.Sin(angle) * (42 + 1);
        }

        /// <summary>
        /// Must be called between spriteBatch.Begin and End; it builds a new string from label and
        /// message on every call.
        /// </summary>
        void drawMessage(string label, object message, Vector2 position)
        {
            spriteBatch.DrawString(smFont, label + message.ToString(), position, Color.White);
        }
    }
}
