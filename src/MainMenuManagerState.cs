using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa
{
    //----------------------------------------------------------------------------------------------------
    //      Function -> highest-level state for main menu that manages all internal menu system
    //                  GameManager functions
    //----------------------------------------------------------------------------------------------------
    public class MainMenuManagerState : GameState
    {
        SpriteBatch spriteBatch;
        GraphicsDevice device;
        Rectangle titleArea = new Rectangle(0, 0, 1, 1);
        Texture2D title;
        /// <summary>
        /// Only one submenu exists at a time, and it is replaced through changeState.
        /// </summary>
        GameState currentState;

        //-----------------------------------------------------------------
        //  Method -> Called once when state is pushed into the State Stack.
        //      Gets the XNA graphics device, spriteBatch and sets various values
        //-----------------------------------------------------------------
        public void Begin()
        {
            spriteBatch = GameManager.spriteBatch;
            device = GameManager.device;

            titleArea.Width = Definitions.ScreenWidth;
            titleArea.Height = Definitions.ScreenHeight;
            title = AssetManager.GetImage("title");

            // The splash state goes first. Update calls currentState unguarded, so Begin must run
            // before Update.
            changeState(new StartUpState());
            SoundMgr.PlayMenuMusic();
        }

        //-----------------------------------------------------------------
        //  Method -> Per frame updates the logic of the state 
        //-----------------------------------------------------------------
        public void Update(GameTime gameTime)
        {
            // The size is refreshed every frame so the title background follows resolution
            // changes.
            titleArea.Width = Definitions.ScreenWidth;
            titleArea.Height = Definitions.ScreenHeight;
            // The submenu updates before the command is read, so a command it sets is handled in
            // the same frame.
            currentState.Update(gameTime);
            
            // CurrentCommand is never cleared here, so a command left set would rebuild the same
            // submenu every frame unless something else resets it.
            switch (GameManager.CurrentCommand)
            {
                case MenuSystem.GUICommand.NewGame:
                    MessageSys.Show = false;
                    if (GameManager.GameInProgress)
                        GameManager.CurrentCommand = MenuSystem.GUICommand.RestartGame;
                    else
                        changeState(new SignInState());
                    break;

                case MenuSystem.GUICommand.InstructionsMenu:
                    MessageSys.Show = false;
                    changeState(new InstructionsMenuState());
                    break;

                case MenuSystem.GUICommand.OptionsMenu:
                    MessageSys.Show = false;
                    changeState(new OptionsMenuState());
                    break;

                case MenuSystem.GUICommand.ScoresMenu:
                    MessageSys.Show = false;
                    changeState(new ScoresState());
                    break;

                case MenuSystem.GUICommand.CreditsMenu:
                    MessageSys.Show = false;
                    changeState(new CreditsState());
                    break;

                case MenuSystem.GUICommand.MainMenu:
                    MessageSys.Show = false;
                    changeState(new MainMenuState());
                    break;
            }
        }

        //-----------------------------------------------------------------
        //  Method -> Per frame draws to the screen, if needed.
        //-----------------------------------------------------------------
        public void Draw(GameTime gameTime)
        {
            spriteBatch.Begin();
            // The title image is drawn inside the shared Begin/End, so submenus draw over it and
            // must not call Begin or End themselves.
            spriteBatch.Draw(title, titleArea, Color.White);
            currentState.Draw(gameTime);
            spriteBatch.End();
        }
        
        //-----------------------------------------------------------------
        //  Method -> This method is called when this GameState is removed from the game's stack 
        //  of states and therefore on its way out of the game.    Is the last method called!
        //-----------------------------------------------------------------
        public void End()
        { }

        //-----------------------------------------------------------------
        //  Method -> Manages the switching between all other menu states
        //-----------------------------------------------------------------
        private void changeState(GameState newState)
        {
            // The old state is ended before the new one begins. A null newState ends the old state
            // but keeps it as currentState.
            if (currentState != null)
                currentState.End();
            if (newState != null)
            {
                currentState = newState;
                currentState.Begin();
            }
        }
    }
}
