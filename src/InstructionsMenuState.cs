/*
 * Shows one instructions image, scaled to three quarters of the screen width and centered, and
 * returns to the main menu on Escape or a pad's B button. Begin must run before Update and Draw,
 * since it fills the aspect ratio and the sprite batch they use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ValtaRa.MenuSystem;

namespace ValtaRa
{
    public class InstructionsMenuState : GameState
    {
        Texture2D instructions;
        float imageAspectRatio;
        SpriteBatch spriteBatch;
        Rectangle rect;

        /// <summary>
        /// Begin is called as soon as the game state is entered
        /// </summary>
        public void Begin()
        {
            instructions = AssetManager.GetImage("instructions");
            imageAspectRatio = (float)instructions.Width / (float)instructions.Height;

            rect = new Rectangle(0, 0, instructions.Width, instructions.Height);

            // Height follows from the image's aspect ratio. A 1600×900 image on a 1280×720 screen
            // gives width 960, height 540, X 160 and Y 90.
            rect.Width = (int)(Definitions.ScreenWidth * 0.75f);
            rect.Height = (int)(rect.Width / imageAspectRatio);
            rect.X = (Definitions.ScreenWidth / 2) - (rect.Width / 2);
            rect.Y = (Definitions.ScreenHeight / 2) - (rect.Height / 2);

            spriteBatch = GameManager.spriteBatch;
        }

        public void Update(GameTime gameTime)
        {
            // Escape on the keyboard, or B on any of the four pads, sets the main menu command.
            for (int n = 0; n < 4; n++)
            {
                if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                }
                else if (Input.ButtonPR(n, Buttons.B))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                }
            }

            // Repeated every frame so a change in screen size rescales and recenters the image.
            rect.Width = (int)(Definitions.ScreenWidth * 0.75f);
            rect.Height = (int)(rect.Width / imageAspectRatio);
            rect.X = (Definitions.ScreenWidth / 2) - (rect.Width / 2);
            rect.Y = (Definitions.ScreenHeight / 2) - (rect.Height / 2);
        }

        public void Draw(GameTime gameTime)
        {
            spriteBatch.Draw(instructions, rect, Color.White);
        }

        public void End()
        {

        }
    }
}
