/*
 * Shows a full-screen message on a black background for a limited time. Setting Show to true
 * starts it. DrawMessage, called each frame, adds the elapsed game time and hides the message once
 * four seconds have passed; hiding through Show also rewinds the timer. Initialize must load the
 * font and background before the first draw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa
{
    public static class MessageSys
    {
        public static string Message = "You must be signed in to Xbox Live to purchase game.";
        private static Microsoft.Xna.Framework.Graphics.SpriteFont font;
        private static Microsoft.Xna.Framework.Graphics.Texture2D background;
        private static TimeSpan timer;
        private static TimeSpan timeLimit = new TimeSpan(0, 0, 4);
        private static float messageSize = 0.0f;
        private static bool show = false;

        public static bool Show
        {
            get { return show; }
            // Only turning the flag off resets the timer, so setting it to true while already
            // shown keeps the elapsed time running.
            set 
            { 
                show = value;
                if(!value)
                {
                    timer = TimeSpan.Zero;
                }
            }
        }

        public static void Initialize()
        {
            background = AssetManager.GetImage("pixel80");
            font = AssetManager.GetFont("Motorwerk20");
        }

        /// <summary>
        /// Draws through GameManager.spriteBatch, so it must be called between that batch's Begin
        /// and End. Text x is (ScreenWidth - text width) / 2, so 400-pixel text on a 1280 screen
        /// starts at 440.
        /// </summary>
        internal static void DrawMessage(GameTime gameTime)
        {
            if (Show)
            {
                timer += gameTime.ElapsedGameTime;
                if (timer >= timeLimit)
                {
                    // On the frame the limit is reached, the message is hidden and nothing is
                    // drawn.
                    Show = false;
                }
                else
                {
                    // The text is centred across the screen.
                    messageSize = font.MeasureString(Message).X;

                    // draw black background
                    GameManager.spriteBatch.Draw(
                        background,
                        new Rectangle(0, 0, Definitions.ScreenWidth, Definitions.ScreenHeight),
                        Color.Black);

                    // draw yellow text
                    GameManager.spriteBatch.DrawString(
                        font,
                        Message,
                        new Vector2((Definitions.ScreenWidth - messageSize) / 2, Definitions.ScreenHeight / 2),
                        Color.Yellow);
                }
            }
        }
    }
}
