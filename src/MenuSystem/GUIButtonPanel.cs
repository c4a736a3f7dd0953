/*
 * Stacks GUI objects vertically in a panel and hands them to an internal GUIMgrX that holds, draws
 * and focuses them. Each added item goes directly below the previous one, and the panel widens to
 * the widest item plus two margins. Draw recenters the panel every frame, then paints the optional
 * background and the items. Commands and label changes pass straight through to GUIMgrX.
 */
namespace ValtaRa.MenuSystem
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GUIButtonPanel : GUIObject
    {
        private Texture2D background;
        private GUIMgrX guiMgr;
        private bool drawItemsCentered;
        private int count;
        private int xMargin;
        private int yMargin;

        public GUIButtonPanel(string label, string name) : base(label, name)
        {
            this.xMargin = 10;
            this.yMargin = 10;
            // Starts as a margin-sized box at y 200, so the first item lands at y 210 and each
            // later item sits one yMargin below the one before it.
            this.boundary = new Rectangle(0, 200, this.xMargin, this.yMargin);
            this.DrawCentered = true;
            this.DrawItemsCentered = false;
            this.guiMgr = new GUIMgrX();
            this.guiMgr.HasFocus = true;
        }

        public void AddGUIObject(GUIObject item)
        {
            this.count++;
            item.DrawCentered = this.DrawItemsCentered;
            // Width only grows, so removing no item and adding a narrower one keeps the widest
            // width seen so far.
            if (item.Boundary.Width + this.xMargin + this.xMargin > this.boundary.Width)
            {
                this.boundary.Width = item.Boundary.Width + this.xMargin + this.xMargin;
            }
            // Example: with the initial boundary, a 30 pixel tall item gets Y 210, height grows
            // from 10 to 50, and the next item starts at 250.
            item.Y = this.boundary.Bottom;
            this.boundary.Height += item.Height + this.yMargin;
            this.guiMgr.AddGUIObject(item);
        }

        public override void Draw()
        {
            if (this.DrawCentered)
            {
                this.boundary.X = Definitions.ScreenWidth / 2 - this.boundary.Width / 2;
            }
            if (this.background != null)
            {
                this.spriteBatch.Draw(this.background, this.boundary, this.spriteColor);
            }
            // Centered items position themselves, so only the non-centered path passes the panel
            // rectangle to GUIMgrX.
            if (this.DrawItemsCentered)
            {
                this.guiMgr.DrawItems();
            }
            else
            {
                this.guiMgr.DrawItems(this.boundary);
            }
        }

        public GUICommand GetCommand()
        {
            return this.guiMgr.GetCommandFromFocusedItem();
        }

        public void SetItemLabel(int index, string label)
        {
            this.guiMgr.SetItemLabel(index, label);
        }

        public bool DrawItemsCentered
        {
            get
            {
                return this.drawItemsCentered;
            }
            set
            {
                this.drawItemsCentered = value;
                // Needed because the constructor sets this property before guiMgr is created.
                if (this.guiMgr != null)
                {
                    this.guiMgr.SetDrawItemsCentered(value);
                }
            }
        }
    }
}
