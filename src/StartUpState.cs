/*
 * Startup screen that MainMenuManagerState opens first. It shows a splash image for five seconds.
 * It then shows a centred message while it waits for the save device and for the high scores to
 * load. Once they are loaded, it sets the MainMenu command.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa
{
    public class StartUpState : GameState
    {
        #region data members
        Rectangle area = new Rectangle(0,0,640,480);
        Texture2D splash;
        SpriteFont font;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Elapsed game time builds up here until it reaches timerMax, which is five seconds. After
        /// that, both Update and Draw switch to the waiting phase.
        /// </summary>
        TimeSpan timer = TimeSpan.Zero;
        TimeSpan timerMax = new TimeSpan(0,0,5);
        string msg = "Please Wait...";
        #endregion

        #region public methods

        public void Begin()
        {
            spriteBatch = GameManager.spriteBatch;
            splash = AssetManager.GetImage("splash");
            font = AssetManager.GetFont("Motorwerk40");
        }

        public void Update(GameTime gameTime)
        {
            if (timer < timerMax)
            {
                timer += gameTime.ElapsedGameTime;
            }
            else
            {
                // Scores load only when the save device is ready. Until then the state keeps
                // polling, and the menu follows once the load has been queued.
                if (!XboxFileIO.ScoresLoaded && XboxFileIO.CheckSaveDeviceReadiness())          // Load the high scores once the save device is ready
                {
                    XboxFileIO.LoadScores();
                    msg = "Loading...";
                }
                else if (XboxFileIO.ScoresLoaded)
                    GameManager.CurrentCommand = MenuSystem.GUICommand.MainMenu;

            }
            // The splash is kept square and inside the title-safe band. With a height of 720 and
            // TitleSafeY of 36, the area is 648 by 648. On a screen 1280 wide, X is 316.
            area.Height = Definitions.ScreenHeight - Definitions.TitleSafeY*2;
            area.Width = area.Height;
            area.X = Definitions.ScreenWidth / 2 - area.Width / 2;
            area.Y = Definitions.TitleSafeY;
        }

        public void Draw(GameTime gameTime)
        {
            GameManager.device.Clear(Color.Black);
            if (timer < timerMax)
            {
                spriteBatch.Draw(splash, area, Color.White);
            }
            else
            {
                // The message is measured and shifted back by half its size on both axes, so it
                // stays centred when msg changes to the loading text.
                spriteBatch.DrawString(font, msg,
                    new Vector2(
                        Definitions.ScreenWidth / 2 - font.MeasureString(msg).X / 2,
                        Definitions.ScreenHeight / 2 - font.MeasureString(msg).Y / 2),
                    Color.Yellow);
            }
        }

        public void End()
        {
            
        }
        #endregion
    }
}
