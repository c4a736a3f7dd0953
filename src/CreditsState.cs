/*
 * Shows a two-page credits screen that swaps its two images every five seconds and returns to the
 * main menu on Escape or a pad's B button. Begin must run before Update and Draw, because both
 * read the first image's width. Update advances the timer, flips the page flag and recenters the
 * text, and Draw picks the image from that flag. Each page is drawn twice: a black copy two pixels
 * up and left, then a white copy on top.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValtaRa.MenuSystem;

namespace ValtaRa
{
    public class CreditsState : GameState
    {
        SpriteBatch spriteBatch = GameManager.spriteBatch;

        bool showPage2;

        TimeSpan timer = TimeSpan.Zero;

        Texture2D credits;
        /// <summary>
        /// Each page stays up this long; reaching it resets the timer and flips showPage2.
        /// </summary>
        TimeSpan timeEnd = new TimeSpan(0, 0, 5);
        Texture2D credits2;
        Texture2D background;
        Rectangle rect;

        float imageAspectRatio;

        #region Position & Color
        Vector2 position = new Vector2(0, 150);

        Color textColor = Color.White;
        Color textShadow = Color.Black;
        #endregion

        /// <summary>
        /// Happens once
        /// </summary>
        public void Begin()
        {
            credits = AssetManager.GetImage("credits");
            credits2 = AssetManager.GetImage("credits2");
            background = AssetManager.GetImage("pixel40");

            rect = new Rectangle(0, 0, credits.Width, credits.Height);
            imageAspectRatio = (float)credits.Width / (float)credits.Height;

            // Centers the first credits image in the title-safe band. With TitleSafeX 64,
            // TitleSafeWidth 1152 and a 600-pixel image, X is 64 + 576 − 300 = 340. Y stays at
            // 150.
            position.X = Definitions.TitleSafeX + (Definitions.TitleSafeWidth / 2)-(credits.Width/2);
        }

        /// <summary>
        /// Happens every update
        /// </summary>
        public void Update(GameTime gameTime)
        {
            timer += gameTime.ElapsedGameTime;

            if (timer >= timeEnd)
            {
                // The timer goes back to zero rather than subtracting timeEnd, so any time past
                // five seconds is dropped.
                timer = TimeSpan.Zero;
                showPage2 = !showPage2;
            }

            for (int n = 0; n < 4; n++)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                } 
                else if(Input.ButtonPR(n, Buttons.B))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                }
            }

            // Recomputed every frame so title-safe changes made on the options screen apply here.
            // credits2 is also placed using the first image's width.
            position.X = Definitions.TitleSafeX + (Definitions.TitleSafeWidth / 2) - (credits.Width / 2);
        }


        /// <summary>
        /// Happens every draw
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            if(!showPage2)
            {
                spriteBatch.Draw(credits, new Vector2(position.X - 2, position.Y - 2), textShadow);
                spriteBatch.Draw(credits, position, textColor);
            }
            else
            {
                spriteBatch.Draw(credits2, new Vector2(position.X - 2, position.Y - 2), textShadow);
                spriteBatch.Draw(credits2, position, textColor);
            }
        }

        /// <summary>
        /// Happens once, just before ending
        /// </summary>
        public void End()
        {

        }
    }
}
