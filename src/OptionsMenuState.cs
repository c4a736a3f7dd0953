/*
 * Runs the options screen: a Mute Music toggle, an Adjust HUD for TV button and a hidden help
 * label. Choosing Adjust HUD turns off GUI focus and enters a mode where the D-pad moves the
 * title-safe rectangle in Definitions and X and Y resize it. The credits screen reads that
 * rectangle to place its content, and B ends the mode. Begin must run first: Update relies on the
 * GUI items it adds, and Draw on the HUD image it loads. B on any pad also sets the main menu
 * command at the start of every Update.
 */
using ValtaRa.MenuSystem;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa
{
    public class OptionsMenuState : GameState
    {
        #region Variables
        GUIMgrX guiMgr = new GUIMgrX();
        Texture2D hudElements;
        /// <summary>
        /// True while the title-safe area is being adjusted. It gates both the pad edits in Update
        /// and the drawing of the HUD image in Draw.
        /// </summary>
        bool drawHUDElements;
        #endregion

        #region GameState Methods
        public void Begin()
        {
            hudElements = AssetManager.GetImage("hudElements");
            // One font serves both buttons and the help label.
            SpriteFont font = AssetManager.GetFont("Motorwerk40");
            guiMgr.HasFocus = true;

            // Create Mute Music GUI object
            Button muteMusic = new Button(
                "Mute Music",                                                          // the text to display
                "btnMuteMusic");

            muteMusic.Active = true;
            muteMusic.Show = true;
            muteMusic.HasFocus = true;                                            // we want the first object to have initial focus
            muteMusic.BackgroundColor = Color.Transparent;
            muteMusic.HighlightedBackground = Color.Transparent;
            muteMusic.Font = font;
            // The label is chosen from the current mute state, so it is correct even if music was
            // muted before this screen opened.
            muteMusic.Label = SoundMgr.MusicMuted  ? "Unmute Music" : "Mute Music";
            muteMusic.ResizeToText();
            muteMusic.DrawCentered = true;
            muteMusic.UnhighlightedTextColor = Color.Red;
            muteMusic.HighlightedTextColor = Color.Yellow;
            muteMusic.Y = 340;
            muteMusic.LeftClickCommand = GUICommand.MuteMusic;         // when LeftClicked() does, it return this command.
            guiMgr.AddGUIObject(muteMusic);                                 // add it to the command manager

            Button adjustHUD = new Button(
                "Adjust HUD for TV",                                                            // the text to display
                "btnAdjustHUD", muteMusic);

            adjustHUD.HasFocus = false;
            adjustHUD.ResizeToText();
            adjustHUD.Y = 380;
            adjustHUD.LeftClickCommand = GUICommand.AdjustHUD;      // when LeftClicked() does, it return this command.
            guiMgr.AddGUIObject(adjustHUD);                                          // add it to the command manager


            Label adjustHUDText = new Label(
                "D-Pad adjusts position of HUD area.\nX and Y adjust width of HUD area.\nB exits.");

            adjustHUDText.Font = font;
            adjustHUDText.ResizeToText();
            // The help label starts hidden and is shown only while the HUD area is being edited.
            adjustHUDText.Show = false;
            adjustHUDText.Active = true;
            adjustHUDText.DrawCentered = true;
            
            adjustHUDText.BackgroundColor = Color.Transparent;
            adjustHUDText.HighlightedBackground = Color.Transparent;

            adjustHUDText.UnhighlightedTextColor = Color.Yellow;
            adjustHUDText.HighlightedTextColor = Color.Yellow;

            // The help text sits at Y 120, above the two buttons placed at 340 and 380.
            adjustHUDText.Y = 120;

            // add it to the command manager
            guiMgr.AddGUIObject(adjustHUDText);
        }
        
        public void Update(GameTime gameTime)
        {
            for (int n = 0; n < 4; n++)
            {
                if (Input.ButtonPR(n, Buttons.B))
                {
                    GameManager.CurrentCommand = GUICommand.MainMenu;
                }   
            }

            GUICommand newCmd = guiMgr.GetCommandFromFocusedItem();

            switch (newCmd)
            {
                case GUICommand.Null:
                    break;
                case GUICommand.MuteMusic:
                    // Mute is toggled from the current state, and the button is relabeled to name
                    // the action it will take next.
                    if (SoundMgr.MusicMuted)
                    {
                        SoundMgr.MuteMusic(false);
                        guiMgr.SetItemLabel((int)GUIItemLabel.MuteMusicButton, "Mute Music");
                    }
                    else
                    {
                        SoundMgr.MuteMusic(true);
                        guiMgr.SetItemLabel((int)GUIItemLabel.MuteMusicButton, "Unmute Music");
                    }
                    
                    
                    newCmd = GUICommand.Null;
                    break;
                case GUICommand.AdjustHUD:
                    // GUI focus stays off for the whole adjust mode and is restored when B ends
                    // it; the help label is shown meanwhile.
                    drawHUDElements = true;
                    guiMgr.HasFocus = false;
                    guiMgr.SetItemShow((int)GUIItemLabel.AdjustHUDLabel, true);
                    newCmd = GUICommand.Null;
                    break;
                default:
                    break;
            }

            if (drawHUDElements)
            {
                // Every pad can edit the area. Each press moves or resizes it by 4 pixels, and
                // presses from several pads in one frame add up.
                for (int n = 0; n < 4; n++)
                {
                    if (Input.ButtonRP(n, Buttons.DPadUp))
                    {
                        Definitions.TitleSafeY -= 4;
                    }
                    if (Input.ButtonRP(n, Buttons.DPadDown))
                    {
                        Definitions.TitleSafeY += 4;
                    }
                    if (Input.ButtonRP(n, Buttons.DPadLeft))
                    {
                        Definitions.TitleSafeX -= 4;
                    }
                    if (Input.ButtonRP(n, Buttons.DPadRight))
                    {
                        Definitions.TitleSafeX += 4;
                    }
                    if (Input.ButtonRP(n, Buttons.X))
                    {
                        Definitions.TitleSafeWidth -= 4;
                    }
                    if (Input.ButtonRP(n, Buttons.Y))
                    {
                        Definitions.TitleSafeWidth += 4;
                    }

                    // X, Y and width clamp at 0 and width at screen width; height is not edited
                    // here.
                    if (Definitions.TitleSafeX < 0)
                    {
                        // With TitleSafeX at 2, one D-pad left press gives −2, which this clamp
                        // raises to 0.
                        Definitions.TitleSafeX = 0;
                    }
                    if (Definitions.TitleSafeY < 0)
                    {
                        Definitions.TitleSafeY = 0;
                    }
                    if (Definitions.TitleSafeWidth < 0)
                    {
                        Definitions.TitleSafeWidth = 0;
                    }

                    if(Definitions.TitleSafeWidth > Definitions.ScreenWidth)
                    {
                        Definitions.TitleSafeWidth = Definitions.ScreenWidth;
                    }

                    // B ends adjust mode, hides the help label and clears the stored gamepad
                    // states before the menu regains focus.
                    if (Input.ButtonRP(n, Buttons.B))
                    {
                        drawHUDElements = false;
                        guiMgr.HasFocus = true;
                        guiMgr.SetItemShow((int)GUIItemLabel.AdjustHUDLabel, false);
                        Input.ClearAllGamepadStates();
                    }
                }
            }
            
        }

        public void Draw(GameTime gameTime)
        {
            guiMgr.DrawItems();

            if (drawHUDElements)
            {
                // The HUD image is stretched over the current title-safe rectangle, showing the
                // area as it is edited.
                GameManager.spriteBatch.Draw(
                    hudElements,
                    new Rectangle(
                        Definitions.TitleSafeX,
                        Definitions.TitleSafeY,
                        Definitions.TitleSafeWidth,
                        Definitions.TitleSafeHeight),
                    Color.White);
            }
        }

        public void End()
        {
        }
        #endregion
    }
}
