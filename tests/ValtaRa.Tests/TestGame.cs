using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using ValtaRa.MenuSystem;

namespace ValtaRa.Tests
{
    /// <summary>
    /// The game as the program starts it, stepped one frame at a time with a made-up clock so a
    /// test does not wait for real time. Keys are pressed by adding them to the keyboard state
    /// the platform keeps.
    /// </summary>
    public class TestGame : GameManager
    {
        static List<Keys> keysDown
        {
            get
            {
                return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            }
        }

        static TestGame instance;

        readonly GameTime gameTime = new GameTime();

        /// <summary>
        /// The one game of the test run: the game's static state allows one start per process.
        /// </summary>
        public static TestGame Instance
        {
            get
            {
                if (instance == null)
                {
                    SharedSaveDevice.RootPath = Path.Combine(Path.GetTempPath(), "ValtaRa.Game-" + Environment.ProcessId);
                    instance = new TestGame();
                    instance.RunOneFrame();
                    Delegate show = (Delegate)typeof(Game).Assembly.GetType("Sdl+Window").GetField("Show").GetValue(null);
                    show.DynamicInvoke(instance.Window.Handle);
                    instance.start();
                }
                return instance;
            }
        }

        /// <summary>
        /// Seconds of game time the start-up screen stayed, its first frame and its last frame.
        /// </summary>
        public double StartUpSeconds { get; private set; }
        public Color[] SplashScreen { get; private set; }
        public Color[] StartUpMessageScreen { get; private set; }

        void start()
        {
            Frames(1, true);
            SplashScreen = Screen("splash");
            while (Field<TimeSpan>(Menu, "timer") < TimeSpan.FromSeconds(5))
            {
                Frames(1);
            }
            while (Menu is StartUpState)
            {
                StartUpSeconds = gameTime.TotalGameTime.TotalSeconds;
                Frames(1, true);
                if (Menu is StartUpState)
                {
                    StartUpMessageScreen = Screen("startup-message");
                }
            }
        }

        public static T Field<T>(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            return (T)field.GetValue(owner is Type ? null : owner);
        }

        /// <summary>
        /// The screen the menu shows now (the main menu, a submenu, the start-up screen).
        /// </summary>
        public GameState Menu
        {
            get { return Field<GameState>(Field<GameState>(typeof(GameManager), "mainMenuState"), "currentState"); }
        }

        public GamePlayState Play
        {
            get { return Field<GamePlayState>(typeof(GameManager), "gamePlayState"); }
        }

        public List<GUIObject> MenuItems
        {
            get { return Field<List<GUIObject>>(Field<GUIMgrX>(Menu, "guiMgr"), "items"); }
        }

        public GUIObject Focused
        {
            get { return MenuItems.Find(item => item.HasFocus); }
        }

        /// <summary>
        /// Moves the menu's highlight down to the item with this label and chooses it.
        /// </summary>
        public void Choose(string label)
        {
            for (int i = 0; i < 12; i++)
            {
                if (Focused != null && Focused.Label == label)
                {
                    Press(Keys.Enter);
                    return;
                }
                Press(Keys.Down);
            }
            throw new InvalidOperationException("no menu item " + label);
        }

        /// <summary>
        /// Back to the main menu with no game in progress, from wherever the last test left it.
        /// </summary>
        public void ToMainMenu()
        {
            MouseButtons(false, false);
            if (!GameManager.ShowMainMenu)
            {
                Press(Keys.Escape);
            }
            for (int i = 0; i < 3 && !(Menu is MainMenuState); i++)
            {
                Press(Keys.Escape);
            }
            if (Field<bool>(Menu, "exitRequested") || Field<bool>(Menu, "newGameRequested"))
            {
                Choose("Cancel");
            }
            if (GameManager.GameInProgress)
            {
                Choose("Exit Game");
                Choose("Ok");
            }
            Frames(2);
        }

        /// <summary>
        /// Presses or releases the mouse buttons of the display, as the player's hand would.
        /// </summary>
        public void MouseButtons(bool left, bool right)
        {
            xdotool((left ? "mousedown" : "mouseup") + " 1");
            xdotool((right ? "mousedown" : "mouseup") + " 3");
        }

        public static void xdotool(string arguments)
        {
            using (System.Diagnostics.Process process = System.Diagnostics.Process.Start("xdotool", arguments))
            {
                process.WaitForExit();
            }
        }

        public void Frames(int count, bool draw = false, double milliseconds = 1000.0 / 60)
        {
            TimeSpan step = TimeSpan.FromMilliseconds(milliseconds);
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < count; i++)
            {
                pumpEvents.Invoke(platform, null);
                FrameworkDispatcher.Update();           // as Game.Tick does: frees finished sounds
                gameTime.ElapsedGameTime = step;
                gameTime.TotalGameTime += step;
                Update(gameTime);
                if (draw && BeginDraw())
                {
                    Draw(gameTime);
                    EndDraw();
                }
            }
        }

        public void Seconds(double seconds, bool draw = false)
        {
            Frames((int)(seconds * 60), draw);
        }

        /// <summary>
        /// Holds the key for a few frames, then lets it go.
        /// </summary>
        public void Press(Keys key)
        {
            keysDown.Add(key);
            Frames(2);
            keysDown.Remove(key);
            Frames(2);
            Frames(1, true);
        }

        public void Hold(Keys key, bool down)
        {
            if (down) keysDown.Add(key); else keysDown.Remove(key);
        }

        /// <summary>
        /// What the last frame put on screen, with a PNG of it beside the test output.
        /// </summary>
        public Color[] Screen(string name)
        {
            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            Color[] pixels = new Color[pp.BackBufferWidth * pp.BackBufferHeight];
            GraphicsDevice.GetBackBufferData(pixels);
            using (Texture2D texture = new Texture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight))
            using (FileStream file = File.Create(Path.Combine(AppContext.BaseDirectory, name + ".png")))
            {
                texture.SetData(pixels);
                texture.SaveAsPng(file, pp.BackBufferWidth, pp.BackBufferHeight);
            }
            return pixels;
        }
    }
}
