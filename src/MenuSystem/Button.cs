/*
 * Clickable menu element. It draws either as a tinted background sprite or as text with a black
 * copy under it, depending on whether its text is empty. A second constructor builds a new button
 * from an existing one, giving it a new label and name but copying the look, state and command
 * settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.MenuSystem
{
    public class Button : GUIObject
    {
        public Button(string label, string name)
            : base(label, name)
        {
        }

        /// <summary>
        /// Copies another button's appearance, focus and activity flags, index and all four click
        /// commands. The label and name come from the arguments instead of the source.
        /// </summary>
        public Button(string label, string name, Button button)
            : base(label, name)
        {
            Name = name;
            Label = label;
            // The sprite is copied only when the source has one. A source with a null sprite
            // leaves this button's own sprite unchanged.
            if (button.sprite != null)
                sprite = button.BackGroundImage;
            boundary = button.Boundary;
            scale = button.Scale;
            Active = button.Active;
            Show = button.Show;
            HasFocus = button.HasFocus;
            DrawCentered = button.DrawCentered;
            Index = button.Index;
            font = button.Font;
            backgroundColor = button.BackgroundColor;
            inactiveSpriteColor = button.InactiveSpriteColor;
            highlightedBackground = button.HighlightedBackground;
            highlightedTextColor = button.HighlightedTextColor;
            unhighlightedTextColor = button.UnhighlightedTextColor;
            inactiveTextColor = button.InactiveTextColor;
            LeftClickCommand = button.LeftClickCommand;
            MiddleClickCommand = button.MiddleClickCommand;
            RightClickCommand = button.RightClickCommand;
            GeneralCommand = button.GeneralCommand;
        }

        public override void Draw()
        {
            // Centering is recomputed on every draw, so it follows changes in screen width. With
            // width 1280 and a button 200 wide, X becomes 540.
            if (DrawCentered)
                boundary.X = Definitions.ScreenWidth / 2 - boundary.Width / 2;
            // With empty text the button is only a sprite. Its tint comes from the active and
            // focus flags: highlighted when focused, the plain background colour when active, and
            // the inactive colour otherwise.
            if (text == "")
            {
                if (Active)
                {
                    if (HasFocus)
                        spriteBatch.Draw(sprite, boundary, highlightedBackground);
                    else
                        spriteBatch.Draw(sprite, boundary, backgroundColor);
                }
                else
                    spriteBatch.Draw(sprite, boundary, inactiveSpriteColor);
            }
            else
            {
                // A black copy of Label is drawn one pixel up and left before base.Draw, so
                // anything the base draws lies on top of it.
                spriteBatch.DrawString(font, Label, new Vector2(X - 1, Y - 1), Color.Black);
                base.Draw();
            }
        }
    }
}
