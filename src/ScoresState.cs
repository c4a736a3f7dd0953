/*
 * Shows the saved high scores as two columns of labels, names on the left and scores on the right.
 * Escape, Back or B returns to the main menu. Begin loads scores from storage only when they are
 * not loaded yet and the save device reports ready; otherwise it lists whatever Scores.GetScores
 * returns. All labels are built once in Begin, so Draw only hands them to the GUI manager.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using ValtaRa.MenuSystem;
using ValtaRa.Gameplay;

namespace ValtaRa
{
    public class ScoresState : GameState
    {
        #region Variables
        GUIMgrX guiMgr = new GUIMgrX();
        SpriteFont font;
        #endregion

        #region GameState Members
        /// <summary>
        /// Begin is called as soon as the game state is entered
        /// </summary>
        public void Begin()
        {
            // Load scores if needed
            if(!XboxFileIO.ScoresLoaded && XboxFileIO.CheckSaveDeviceReadiness())
            {
                XboxFileIO.LoadScores();
            }

            font = AssetManager.GetFont("Motorwerk20");

            PlayerScore[] scores = ValtaRa.Gameplay.Scores.GetScores();

            Label name, score;

            // Rows start a quarter of the way down. On a 1280×720 screen curY starts at 180, names
            // sit at X 448 and scores at X 768.
            int curY = Definitions.ScreenHeight / 4;
            int nameX = (int)(Definitions.ScreenWidth * 0.35f);
            int scoreX = (int)(Definitions.ScreenWidth * 0.6f);

            foreach (PlayerScore s in scores)
            {
                name = new Label(s.Name);
                name.Active = true;
                name.Show = true;
                name.Font = font;
                name.ResizeToText();
                name.BackgroundColor = Color.Transparent;
                name.HighlightedBackground = Color.Transparent;
                name.UnhighlightedTextColor = Color.Yellow;

                name.X = nameX;
                name.Y = curY;

                guiMgr.AddGUIObject(name);

                score = new Label(s.Score.ToString());
                score.Active = true;
                score.Show = true;
                score.Font = font;
                score.ResizeToText();
                score.BackgroundColor = Color.Transparent;
                score.HighlightedBackground = Color.Transparent;
                score.UnhighlightedTextColor = Color.Yellow;

                score.X = scoreX;
                score.Y = curY;

                // After each row, curY moves down by the score label's height after ResizeToText,
                // so row spacing follows the font.
                curY += score.Height;

                guiMgr.AddGUIObject(score);
            }
        }

        public void Update(GameTime gameTime)
        {
            // Escape returns at once and skips the pad checks.
            if (Input.KeyPR(Keys.Escape))
            {
                GameManager.CurrentCommand = GUICommand.MainMenu;
                return;
            }

            for (int n = 0; n < 4; n++)
            {
                // Back on any pad ends the loop early. B sets the same command but lets the loop
                // go on to the remaining pads.
                if (Input.Back(n))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                    break;
                }
                if (Input.ButtonPR(n, Buttons.B))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                }   
            }
        }

        public void Draw(GameTime gameTime)
        {
            guiMgr.DrawItems();
        }

        public void End()
        {
        }
        #endregion
    }
}
