using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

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
                    instance = new TestGame();
                    instance.RunOneFrame();
                    Delegate show = (Delegate)typeof(Game).Assembly.GetType("Sdl+Window").GetField("Show").GetValue(null);
                    show.DynamicInvoke(instance.Window.Handle);
                }
                return instance;
            }
        }

        public void Frames(int count, bool draw = true, double milliseconds = 1000.0 / 60)
        {
            TimeSpan step = TimeSpan.FromMilliseconds(milliseconds);
            object platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            MethodInfo pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < count; i++)
            {
                pumpEvents.Invoke(platform, null);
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
            Frames(3);
            keysDown.Remove(key);
            Frames(3);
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
