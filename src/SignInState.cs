/*
 * Opens the system sign-in screen on entry if any player is signed out, then checks each frame and
 * starts play once scores are loaded.
 */
using EasyStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using ValtaRa.MenuSystem;

namespace ValtaRa
{
    public class SignInState : GameState
    {
        /// <summary>
        /// Begin is called as soon as the game state is entered
        /// </summary>
        public void Begin()
        {
            if (Input.PlayersNotSignedIn > 0)
            {
                // Four panes with onlineOnly false let up to four local profiles sign in.
                Guide.ShowSignIn(4, false);
            }
        }

        public void Update(GameTime gameTime)
        {
            // Loading happens on one frame and the switch on a later one, once ScoresLoaded is
            // true. If the device is never ready, the state keeps waiting.
            if(!XboxFileIO.ScoresLoaded && XboxFileIO.CheckSaveDeviceReadiness())
            {
                XboxFileIO.LoadScores();
            }
            else if (XboxFileIO.ScoresLoaded)
            {
                // Marks the game as running, switches state, starts the gameplay music and sets
                // the main menu command.
                GameManager.GameInProgress = true;
                GameManager.SwitchState();
                SoundMgr.PlayGameplayMusic();
                GameManager.CurrentCommand = GUICommand.MainMenu;
            }
        }

        public void Draw(GameTime gameTime)
        {
            
        }

        public void End()
        {

        }
    }
}
