/*
 * Static text element. CheckBoundary always returns false, and Draw places a black copy of the
 * text one pixel up and left before the base drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ValtaRa.MenuSystem
{
    public class Label : GUIObject
    {
        public Label(string text)
            : base(text, "")
        {
        }
        public override bool CheckBoundary()
        { return false; }
        public override void Draw()
        {
            spriteBatch.DrawString(font, Label, new Vector2(X-1, Y-1), Color.Black);
            base.Draw();
        }
    }
}
