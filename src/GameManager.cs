#region Using Statements
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValtaRa.Gameplay;
using ValtaRa.MenuSystem;
using ValtaRa.Graphics;

using EasyStorage;
#endregion


namespace ValtaRa
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class GameManager : Microsoft.Xna.Framework.Game
	{
		#region Invariables
		/// <summary>
		/// These are static so other classes can reach them. They stay null until the constructor,
		/// Initialize and LoadContent assign them.
		/// </summary>
		public static GraphicsDeviceManager graphics;
		public static SpriteBatch spriteBatch;
		public static GraphicsDevice device;

		private static TimeSpan timeBetweenRender;

		public static bool GameInProgress = false;
		internal static bool ShowMainMenu = true;

		/// <summary>
		/// Both states are created when the type initializes. Begin is called on them in
		/// LoadContent.
		/// </summary>
		private static GameState mainMenuState = new MainMenuManagerState();
		private static GamePlayState gamePlayState = new GamePlayState();

		private bool scoresLoaded = false;

		//saves the current command from the menu to make the events more concurent....
		public static GUICommand CurrentCommand = GUICommand.Null;

		//60 frames per second time 1000/60 = 16.6666666
		private const double SIXTYFPS = 16.666666666666668;
		#endregion

		#region Methods
		/// <summary>
		/// The game pauses only when switching from running gameplay to the menu. Switching back
		/// does not unpause.
		/// </summary>
		public static void SwitchState()
		{
			if (GameInProgress && !ShowMainMenu)
			{
				gamePlayState.Paused = true;
			}
			ShowMainMenu = !ShowMainMenu;
		}

		public GameManager()
		{
			// Adding GamerServicesComponent here is what lets Guide and the SignedInGamer events
			// work later on.
			graphics = new GraphicsDeviceManager(this);
			Content.RootDirectory = "Content";

			Components.Add(new GamerServicesComponent(this));
		}


		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			// Only modes in the Color surface format are offered.
			var displayModes = GraphicsDevice.Adapter.SupportedDisplayModes;
			var list = new List<DisplayMode>();
			foreach (DisplayMode mode in displayModes)
			{
				if (mode.Format == SurfaceFormat.Color)
				{
					list.Add(mode);
				}
			}
			Definitions.SetDisplayModes(list);

			Definitions.VSync = true;
			Definitions.FullScreen = true;
			Definitions.BloomEffect = true;

			// Display sizes of 480 lines or fewer keep the dimensions already set in Definitions.
			if (GraphicsDevice.DisplayMode.Height > 480)
			{
				Definitions.SetScreenDimensions(GraphicsDevice.DisplayMode.Width,
					GraphicsDevice.DisplayMode.Height);
			}

			// These preferences take effect only through the ApplyChanges call below.
			graphics.PreferMultiSampling = true;
			graphics.SynchronizeWithVerticalRetrace = Definitions.VSync;
			graphics.PreferredBackBufferWidth = Definitions.ScreenWidth;
			graphics.PreferredBackBufferHeight = Definitions.ScreenHeight;
			graphics.IsFullScreen = Definitions.FullScreen;
			graphics.ApplyChanges();

			device = graphics.GraphicsDevice;
			device.PresentationParameters.MultiSampleCount = 4;

			// Update runs at the fixed TargetElapsedTime, not once per rendered frame.
			IsFixedTimeStep = true;
			timeBetweenRender = TimeSpan.Zero;

			// This is added before base.Initialize so it is initialized along with the other
			// components.
			Components.Add(XboxFileIO.Initialize());

			base.Initialize();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			AssetManager.LoadContent(Content);
			SoundMgr.Initialize();
			MessageSys.Initialize();
			spriteBatch = new SpriteBatch(GraphicsDevice);
			BloomManager.Initialize(GraphicsDevice);
			HardwareInstancing.Initialize(GraphicsDevice);
			CurrentCommand = GUICommand.Null;

			gamePlayState.Begin();
			mainMenuState.Begin();

			// These are static events. Each LoadContent call adds another handler.
			SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(On_SignIn);
			// Handle sign-out
			SignedInGamer.SignedOut +=
				new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

			// The default table entries are added on every LoadContent call.
			Scores.AddScore("Zorbo", 10000);
			Scores.AddScore("Quillan", 9000);
			Scores.AddScore("Mavrin", 8000);
			Scores.AddScore("Tekla", 7000);
			Scores.AddScore("Dorrin", 6000);
			Scores.AddScore("Vex", 5000);
			Scores.AddScore("Olan", 4000);
			Scores.AddScore("Pimsy", 3000);
			Scores.AddScore("Ruxo", 2000);
			Scores.AddScore("Jessa", 1000);
		}


		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
			Content.Unload();
			mainMenuState.End();
			gamePlayState.End();
			BloomManager.Dispose();
			Vibration.StopAllVibrations();
			SoundMgr.Dispose();
		}


		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			// While the Guide overlay is showing, input and game logic are skipped but sound keeps
			// updating.
			if (!Guide.IsVisible)
			{
				//Update the Input Class
				Input.Begin();
				if (ShowMainMenu)
				{
					mainMenuState.Update(gameTime);

					// Gameplay still advances behind the menu.
					gamePlayState.UpdateDuringMenus(gameTime);

					// The command is reset to Null after handling, so each command is acted on in
					// one frame only.
					if (CurrentCommand != GUICommand.Null)
					{
						//if any command was issued, proccess it
						switch (CurrentCommand)
						{
							// Ends the current game but stays in the menu, after saving the
							// scores.
							case GUICommand.ExitGame:
								//Save the scores
								Scores.SaveCurrentScores();
								//reset the game
								GameInProgress = false;

								gamePlayState.RestartGame();
								SoundMgr.PlayMenuMusic();
								ShowMainMenu = true;
								break;
							// Scores are written through XboxFileIO before Exit.
							case GUICommand.ExitProgram:
								//Save scores
								XboxFileIO.SaveScores();
								//terminate game
								Exit();
								break;
							// The restart hides the menu and keeps a game in progress, so play
							// resumes at once, with its music.
							case GUICommand.RestartGame:
								gamePlayState.RestartGame();
								GameInProgress = true;
								SoundMgr.PlayGameplayMusic();
								ShowMainMenu = false;
								break;
						}
						//reset the current commands to null
						CurrentCommand = GUICommand.Null;
					}
				}
				else
				{
					gamePlayState.Update(gameTime);
				}

				//update the Input Class
				Input.End();
			}
			SoundMgr.Update();
			base.Update(gameTime);
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			// Gameplay is drawn every frame, and the menu is drawn over it afterward. Swapping
			// this order would hide the menu.
			gamePlayState.Draw(gameTime);

			if (ShowMainMenu)
			{
				mainMenuState.Draw(gameTime);
			}

			base.Draw(gameTime);
		}


		private static void On_SignIn(object sender, SignedInEventArgs e)
		{
			var gamer = e.Gamer;

			// Clears the existing buffer in place before the gamertag is appended.
			DataMgr.PlayerNames[(int)gamer.PlayerIndex].Length = 0;
			DataMgr.PlayerNames[(int)gamer.PlayerIndex].Append(gamer.Gamertag);

			Input.PlayersNotSignedIn--;
			Input.SignedInPlayers[(int)gamer.PlayerIndex] = true;
		}

		void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
		{
			// This undoes the two sign-in changes for that player's slot.
			Input.PlayersNotSignedIn++;
			Input.SignedInPlayers[(int)e.Gamer.PlayerIndex] = false;
		}
		#endregion
	}
}
