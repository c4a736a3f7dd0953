/*
 * Builds and runs the main menu. It has a column of buttons, a hidden Ok/Cancel pair used as a
 * confirmation prompt, a Buy Game button in trial mode, and four labels asking connected but
 * signed-out controllers to sign in. Begin creates every GUI item, and the order of its
 * AddGUIObject calls matters because Update addresses items by index. Each Update reads the
 * focused item's command and changes what is shown depending on whether a game is in progress. It
 * then hands the result to GameManager.CurrentCommand, or switches state for Continue. The two
 * request flags carry a pending confirmation across frames and make Draw show the warning.
 */
using System.Linq;
using ValtaRa.MenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace ValtaRa
{
    public class MainMenuState : GameState
    {
        #region Variables

        GUIMgrX guiMgr;
        SpriteFont font;
        
        /// <summary>
        /// One label per player slot, drawn at the left of the screen in the slot's color.
        /// </summary>
        Label[] players = new Label[4];

        /// <summary>
        /// Set while the prompt asks whether to abandon a running game via Exit or New Game; Ok or
        /// Cancel clears them.
        /// </summary>
        bool exitRequested;
        bool newGameRequested;

        #endregion
        /// <summary>
        /// Begin is called as soon as the game state is entered
        /// </summary>
        public void Begin()
        {
            guiMgr = new GUIMgrX();
            guiMgr.HasFocus = true;

            // Calculate center location of play button.
            Rectangle center = new Rectangle(Definitions.ScreenWidth / 2 - 75, Definitions.ScreenHeight / 2 - 80, 150, 40);

            // Create Play button and add it
            Button play = new Button("New Game", "btnNewGame");
            // Only New Game gets full styling here. Each later button is built with the previous
            // button as third argument and then sets its own text, size, position and command.
            play.Active = true;
            play.Show = true;
            play.HasFocus = true;
            play.Font = AssetManager.GetFont("Motorwerk40");
            play.ResizeToText();
            // ResizeToText runs first and the height is then forced to 32, so every row has the
            // same height whatever the font measures.
            play.Height = 32;
            // The anchor is 75 pixels left of and 80 above the screen center; on a 1280×720 screen
            // that is (565, 280).
            play.Location = center.Location;
            play.BackgroundColor = Color.Transparent;
            play.HighlightedBackground = Color.Transparent;
            play.UnhighlightedTextColor = Color.Red;
            play.HighlightedTextColor = Color.Yellow;
            play.DrawCentered = true;
            play.LeftClickCommand = GUICommand.NewGame;
            guiMgr.AddGUIObject(play);

            // Create instructions button and add it to guiMgr
            Button options = new Button("Instructions", "btnInstructions", play);
            options.HasFocus = false;
            options.ResizeToText();
            options.Height = 32;
            // Each following button sits 45 pixels below the one before, so the seventh, the exit
            // button, lands at center.Y + 270.
            options.Y = center.Y + 45;
            options.LeftClickCommand = GUICommand.InstructionsMenu;
            guiMgr.AddGUIObject(options);

            Button scoreboard = new Button("Options", "btnOptions", options);
            scoreboard.ResizeToText();
            scoreboard.Height = 32;
            scoreboard.Y = center.Y + 90;
            scoreboard.LeftClickCommand = GUICommand.OptionsMenu;
            guiMgr.AddGUIObject(scoreboard);

            Button scores = new Button("Scores", "btnScores", scoreboard);
            scores.ResizeToText();
            scores.Height = 32;
            scores.Y = center.Y + 135;
            scores.LeftClickCommand = GUICommand.ScoresMenu;
            guiMgr.AddGUIObject(scores);

            Button credits = new Button("Credits", "btnCredits", scores);
            credits.ResizeToText();
            credits.Height = 32;
            credits.Y = center.Y + 180;
            credits.LeftClickCommand = GUICommand.CreditsMenu;
            guiMgr.AddGUIObject(credits);

            Button resume = new Button("Continue", "btnContinue", credits);
            // Continue starts hidden and inactive. Update shows it while a game is in progress and
            // hides it again once none is.
            resume.Active = false;
            resume.Show = false;
            resume.ResizeToText();
            resume.Height = 32;
            resume.Y = center.Y + 225;
            resume.LeftClickCommand = GUICommand.ContinueGame;
            guiMgr.AddGUIObject(resume);

            Button exit = new Button("Exit Program", "btnExit", resume);
            exit.Active = true;
            exit.Show = true;
            exit.ResizeToText();
            exit.Height = 32;
            exit.Y = center.Y + 270;
            exit.LeftClickCommand = GUICommand.ExitGame;
            guiMgr.AddGUIObject(exit);

            // Ok and Cancel form the confirmation prompt and start hidden. Ok sits 10 pixels below
            // the vertical center and Cancel 10 pixels below Ok's bottom edge.
            Button okay = new Button("Ok", "btnOk", exit);
            okay.Active = false;
            okay.Show = false;
            okay.ResizeToText();
            okay.Height = 32;
            okay.DrawCentered = true;
            okay.Y = (Definitions.ScreenHeight / 2) + 10;
            okay.LeftClickCommand = GUICommand.Ok;
            guiMgr.AddGUIObject(okay);

            Button cancel = new Button("Cancel", "btnCancel", okay);
            cancel.ResizeToText();
            cancel.Height = 32;
            cancel.Y = okay.Boundary.Bottom + 10;
            cancel.LeftClickCommand = GUICommand.Cancel;
            guiMgr.AddGUIObject(cancel);

            // Buy Game is added only in trial mode, as the tenth item. That is why Update touches
            // index 9 only under the same check. It sits 42 pixels above the column's top.
            if (Guide.IsTrialMode)
            {
                Button trial = new Button("Buy Game", "btnBuyGame", cancel);
                trial.ResizeToText();
                trial.Active = true;
                trial.Show = true;
                trial.Y = center.Top - 42;
                trial.LeftClickCommand = GUICommand.BuyGame;
                guiMgr.AddGUIObject(trial);
            }

            this.font = AssetManager.GetFont("Motorwerk20");

            // Each label starts empty and gets text only for a pad that is connected but not
            // signed in; Update rewrites these labels every frame.
            for (int i = 0; i < 4; i++)
            {
                players[i] = new Label("");
                players[i].Font = font;

                if (!Input.SignedInPlayers[i] && Input.GetCurrGPS(i).IsConnected)
                {
                    players[i].Label = "Player " + (i + 1) + "Please Sign-In";
                }

                
                players[i].ResizeToText();
                players[i].X = 150;
                // Labels stack 30 pixels apart at X 150, starting 80 pixels above the vertical
                // center.
                players[i].Y = (Definitions.ScreenHeight / 2) - 80 + (i * 30);
                players[i].BackgroundColor = Color.Transparent;
                players[i].Active = true;
            }

            // Colors follow the blue, green, red and purple order used for player slots in
            // DataMgr.
            players[(int)PlayerIndex.One].UnhighlightedTextColor = Color.Blue;
            players[(int)PlayerIndex.Two].UnhighlightedTextColor = Color.Green;
            players[(int)PlayerIndex.Three].UnhighlightedTextColor = Color.Red;
            players[(int)PlayerIndex.Four].UnhighlightedTextColor = Color.Violet;

        }

        public void Update(GameTime gameTime)
        {
            GUICommand newCmd = guiMgr.GetCommandFromFocusedItem();

            

            if (GameManager.GameInProgress)
            {
                // Unless a confirmation is pending, Continue is made visible and the last button
                // reads Exit Game, so the menu offers resuming or leaving the running game.
                if(!newGameRequested && !exitRequested)
                {
                    if(!guiMgr.GetItemActive((int)GUIItemLabel.ContinueGame))
                    {
                        guiMgr.SetItemActive((int)GUIItemLabel.ContinueGame, true);
                        guiMgr.SetItemShow((int)GUIItemLabel.ContinueGame, true);
                    }

                    guiMgr.SetItemLabel((int)GUIItemLabel.ExitGame, "Exit Game");
                }

                switch (newCmd)
                {
                    case GUICommand.Null:
                        break;
                    case GUICommand.RestartGame:
                        break;
                    case GUICommand.OpenPanel:
                        break;
                    case GUICommand.NewGame:
                        // Indices 0 to 6 are the seven column buttons, in the order Begin added
                        // them. Hiding them leaves only the prompt on screen.
                        for (int i = 0; i < 7; i++)
                        {
                            guiMgr.SetItemShow(i, false);
                            guiMgr.SetItemActive(i, false);
                        }

                        // In trial mode the tenth item, Buy Game, is hidden too. Without trial
                        // mode only nine items exist, so index 9 is skipped.
                        if (Guide.IsTrialMode)
                        {
                            guiMgr.SetItemShow(9, false);
                            guiMgr.SetItemActive(9, false);
                        }

                        guiMgr.SetItemShow((int)GUIItemLabel.PromptLabel, true);
                        guiMgr.SetItemActive((int)GUIItemLabel.PromptLabel, true);
                        guiMgr.SetItemShow((int)GUIItemLabel.OkayButton, true);
                        guiMgr.SetItemFocus((int)GUIItemLabel.OkayButton, true);
                        guiMgr.SetItemActive((int)GUIItemLabel.OkayButton, true);

                        // The request is not forwarded yet. The flag is set and the command
                        // cleared, so no new game starts until Ok confirms it.
                        newGameRequested = true;
                        newCmd = GUICommand.Null;
                        break;
                    // Same prompt as New Game; only the flag differs, and Ok later uses it to
                    // choose the command.
                    case GUICommand.ExitGame:
                        for (int i = 0; i < 7; i++)
                        {
                            guiMgr.SetItemShow(i, false);
                            guiMgr.SetItemActive(i, false);
                        }

                        if (Guide.IsTrialMode)
                        {
                            guiMgr.SetItemShow(9, false);
                            guiMgr.SetItemActive(9, false);
                        }

                        guiMgr.SetItemShow((int)GUIItemLabel.PromptLabel, true);
                        guiMgr.SetItemActive((int)GUIItemLabel.PromptLabel, true);
                        guiMgr.SetItemShow((int)GUIItemLabel.OkayButton, true);
                        guiMgr.SetItemFocus((int)GUIItemLabel.OkayButton, true);
                        guiMgr.SetItemActive((int)GUIItemLabel.OkayButton, true);


                        exitRequested = true;
                        newCmd = GUICommand.Null;
                        break;
                    // Ok turns the pending request into the real command, NewGame or ExitGame,
                    // which then reaches GameManager.CurrentCommand below. Either way the menu is
                    // restored.
                    case GUICommand.Ok:
                        if(newGameRequested)
                        {
                            newGameRequested = false;

                            // We just change the command
                            newCmd = GUICommand.NewGame;
                        }
                        else if (exitRequested)
                        {
                            exitRequested = false;

                            newCmd = GUICommand.ExitGame;
                            // After leaving the game, the last button goes back to exiting the
                            // program.
                            guiMgr.SetItemLabel((int)GUIItemLabel.ExitGame, "Exit Program");
                        }
                        
                        for (int i = 0; i < 7; i++)
                        {
                            guiMgr.SetItemShow(i, true);
                            guiMgr.SetItemActive(i, true);
                        }

                        if (Guide.IsTrialMode)
                        {
                            guiMgr.SetItemShow(9, true);
                            guiMgr.SetItemActive(9, true);
                        }

                        guiMgr.SetItemShow((int)GUIItemLabel.PromptLabel, false);
                        guiMgr.SetItemActive((int)GUIItemLabel.PromptLabel, false);
                        guiMgr.SetItemShow((int)GUIItemLabel.OkayButton, false);
                        guiMgr.SetItemActive((int)GUIItemLabel.OkayButton, false);
                        guiMgr.SetItemFocus((int)GUIItemLabel.OkayButton, false);
                        // Focus moves back to the start button, because the Ok button holding it
                        // has just been hidden.
                        guiMgr.SetItemFocus((int)GUIItemLabel.StartButton, true);

                        break;
                    case GUICommand.Cancel:
                        newGameRequested = false;
                        exitRequested = false;

                        for (int i = 0; i < 7; i++)
                        {
                            guiMgr.SetItemShow(i, true);
                            guiMgr.SetItemActive(i, true);
                        }

                        if (Guide.IsTrialMode)
                        {
                            guiMgr.SetItemShow(9, true);
                            guiMgr.SetItemActive(9, true);
                        }

                        guiMgr.SetItemShow((int)GUIItemLabel.PromptLabel, false);
                        guiMgr.SetItemActive((int)GUIItemLabel.PromptLabel, false);
                        guiMgr.SetItemShow((int)GUIItemLabel.OkayButton, false);
                        guiMgr.SetItemActive((int)GUIItemLabel.OkayButton, false);
                        guiMgr.SetItemFocus((int)GUIItemLabel.OkayButton, false);
                        guiMgr.SetItemFocus((int)GUIItemLabel.StartButton, true);

                        // Cancel drops both flags and clears the command, so nothing is forwarded.
                        newCmd = GUICommand.Null;
                        break;
                    default:
                        break;
                }
            }
            else if (newCmd == GUICommand.ExitGame)
            {
                // With no game in progress, the exit button quits the program outright, so its
                // command is replaced with ExitProgram.
                newCmd = GUICommand.ExitProgram;
                guiMgr.SetItemFocus((int)GUIItemLabel.ContinueGame, false);
                guiMgr.SetItemFocus((int)GUIItemLabel.StartButton, true);
            }
            else if(newCmd == GUICommand.NewGame)
            {
                // Starting a game from the idle menu relabels the exit button at once, so it reads
                // Exit Game when the menu is next shown during play.
                guiMgr.SetItemLabel((int)GUIItemLabel.ExitGame, "Exit Game");
            }
            else if (guiMgr.GetItemActive((int)GUIItemLabel.ContinueGame))
            {
                // The game has ended, so Continue goes and the last button exits the program again.
                guiMgr.SetItemActive((int)GUIItemLabel.ContinueGame, false);
                guiMgr.SetItemShow((int)GUIItemLabel.ContinueGame, false);
                guiMgr.SetItemFocus((int)GUIItemLabel.StartButton, true);
                guiMgr.SetItemLabel((int)GUIItemLabel.ExitGame, "Exit Program");
            }

            // If no longer in Trial mode, hide the Buy Game
            // button if it is still shown
            if (!Guide.IsTrialMode)
            {
                // Buy Game is hidden once the trial ends. Focus goes to the start button in case
                // it had been on Buy Game.
                if(guiMgr.GetItemShown((int)GUIItemLabel.BuyGameButton))
                {
                    guiMgr.SetItemShow((int)GUIItemLabel.BuyGameButton, false);
                    guiMgr.SetItemFocus((int)GUIItemLabel.StartButton, true);
                }
            }

            // Determine if we need to switch game states
            if (newCmd == GUICommand.ContinueGame)
            {
                // Continue skips CurrentCommand: SwitchState is called directly, and
                // CurrentCommand keeps whatever value it already had.
                GameManager.SwitchState();
            }
            else
            {
                // Every other command, Null included, is written each frame, so an idle menu keeps
                // sending Null.
                GameManager.CurrentCommand = newCmd;
            }

            for (int i = 0; i < 4; i++)
            {
                // For a connected pad whose player has not signed in, the label asks for sign-in
                // and the stored name becomes "Sign In". Setting Length to 0 empties the shared
                // builder in DataMgr without replacing it.
                if (!Input.SignedInPlayers[i] && Input.GetCurrGPS(i).IsConnected)
                {
                    players[i].Label = "Player " + (i + 1) + " Please Sign-In";
                    DataMgr.PlayerNames[i].Length = 0;
                    DataMgr.PlayerNames[i].Append("Sign In");
                }
                else
                {
                    // Signed-in or disconnected slots show no text.
                    players[i].Label = "";
                }
            }
        }

        public void Draw(GameTime gameTime)
        {
            for (int n = 0; n < 4; n++)
            {
                players[n].Draw();
            }

            // Draw the GUI
            guiMgr.DrawItems();

            // Draw exit message
            if(exitRequested || newGameRequested)
            {
                // The same warning is shown for both a pending new game and a pending exit.
                string str = "Are you sure? You're current game will be lost!";

                Vector2 pos = font.MeasureString(str);
                // MeasureString returns the text's width in X and height in Y. The text is
                // centered horizontally and sits 40 pixels above the vertical center.
                pos.X = Definitions.ScreenWidth / 2 - pos.X / 2;
                pos.Y = Definitions.ScreenHeight / 2 - pos.Y / 2 - 40;

                GameManager.spriteBatch.DrawString(
                    font,
                    str,
                    pos,
                    Color.Black);

                // The black copy is drawn first at the measured spot, then the yellow one two
                // pixels up and left over it, giving a drop shadow.
                pos.X -= 2;
                pos.Y -= 2;

                GameManager.spriteBatch.DrawString(
                    font,
                    str,
                    pos,
                    Color.Yellow);
            }

            // Draw any messages that should be on the screen
            MessageSys.DrawMessage(gameTime);
        }

        public void End()
        {

        }
    }
}
