/*
 * Serves as the base for menu widgets, holding one Rectangle that sets where the widget is
 * hit-tested, filled and labelled. The constructor takes the shared sprite batch, a one-pixel
 * image and the default font from GameManager and AssetManager, so those must be ready before any
 * widget is built. Draw picks background and text colors from the Active and HasFocus flags and
 * must run between Begin and End on that sprite batch. Subclasses override Draw, CheckBoundary and
 * the virtual properties to change behavior.
 */
namespace ValtaRa.MenuSystem
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System;

    public abstract class GUIObject
    {
        protected string name;
        protected SpriteBatch spriteBatch;
        protected Texture2D sprite;
        protected SpriteFont font;
        protected string text;
        /// <summary>
        /// Mutable struct field; the Boundary property returns a copy, so size and position changes
        /// must go through X, Y, Width, Height, Location or Scale.
        /// </summary>
        protected Rectangle boundary;
        protected Color spriteColor;
        protected Color backgroundColor;
        protected Color highlightedBackground;
        /// <summary>
        /// Overwritten on every active Draw with the highlighted or unhighlighted color, so any
        /// other value lasts only until the next frame.
        /// </summary>
        protected Color textColor;
        protected Color unhighlightedTextColor;
        protected Color highlightedTextColor;
        protected Color inactiveSpriteColor;
        protected Color inactiveTextColor;
        /// <summary>
        /// Horizontal padding on each side of the label, used both for text placement and by
        /// ResizeToText.
        /// </summary>
        protected int widthMargin;
        protected int heightMargin;
        /// <summary>
        /// Multiplier applied to the measured text size in ResizeToText and to the current boundary
        /// when Scale is set.
        /// </summary>
        protected float scale;

        public GUIObject(string label, string name)
        {
            // The sprite batch is captured once here, so a widget keeps drawing with whichever
            // batch GameManager held when it was built.
            this.spriteBatch = GameManager.spriteBatch;
            this.sprite = AssetManager.GetImage("pixel");
            this.font = AssetManager.GetFont("default");
            this.text = "GUI Object";
            this.name = "GUIObject";
            this.unhighlightedTextColor = Color.Black;
            this.highlightedTextColor = Color.YellowGreen;
            this.inactiveSpriteColor = Color.Gray;
            this.inactiveTextColor = Color.DarkGray;
            this.widthMargin = 4;
            this.heightMargin = 2;
            this.scale = 1f;
            this.spriteColor = Color.White;
            this.backgroundColor = Color.White;
            this.highlightedBackground = Color.YellowGreen;
            this.textColor = Color.Black;
            this.boundary = new Rectangle(0, 0, 20, 10);
            this.text = label;
            this.name = name;
            // Active is not set here and so starts false, which means a new widget draws in
            // inactive colors and never reports a mouse hit until Active is turned on.
            this.HasFocus = false;
            this.LeftClickCommand = GUICommand.Null;
            this.RightClickCommand = GUICommand.Null;
            this.MiddleClickCommand = GUICommand.Null;
        }

        /// <summary>
        /// Uses the mouse position in screen pixels; XNA Rectangle.Contains includes the left and
        /// top edges but not the right and bottom, so a 20 by 10 box at the origin contains (19, 9)
        /// but not (20, 5).
        /// </summary>
        public virtual bool CheckBoundary()
        {
            if (this.Active && this.boundary.Contains(new Point(Mouse.GetState().X, Mouse.GetState().Y)))
            {
                return true;
            }
            return false;
        }

        public virtual void Draw()
        {
            if (this.DrawCentered)
            {
                // Integer division centers the box: on an 800 pixel wide screen, a 20 pixel wide
                // box gets X 400 minus 10, which is 390.
                this.boundary.X = Definitions.ScreenWidth / 2 - this.boundary.Width / 2;
            }
            if (this.Active)
            {
                if (this.HasFocus)
                {
                    // A Transparent background color skips the fill entirely, giving a text-only
                    // widget.
                    if ((this.sprite != null) && (this.highlightedBackground != Color.Transparent))
                    {
                        this.spriteBatch.Draw(this.sprite, this.boundary, this.highlightedBackground);
                    }
                    this.textColor = this.highlightedTextColor;
                }
                else
                {
                    if ((this.sprite != null) && (this.backgroundColor != Color.Transparent))
                    {
                        this.spriteBatch.Draw(this.sprite, this.boundary, this.backgroundColor);
                    }
                    this.textColor = this.unhighlightedTextColor;
                }
                if (this.text != null)
                {
                    // Text is inset by widthMargin from the left edge and drawn flush with the
                    // top, with no vertical padding.
                    this.spriteBatch.DrawString(this.font, this.text, new Vector2(this.boundary.X + this.widthMargin, this.boundary.Y), this.textColor);
                }
            }
            else
            {
                if ((this.sprite != null) && (this.inactiveSpriteColor != Color.Transparent))
                {
                    this.spriteBatch.Draw(this.sprite, this.boundary, this.inactiveSpriteColor);
                }
                if (this.text != null)
                {
                    this.spriteBatch.DrawString(this.font, this.text, new Vector2(this.boundary.X + this.widthMargin, this.boundary.Y), this.inactiveTextColor);
                }
            }
        }

        /// <summary>
        /// Example: text measuring 50 pixels wide with margins of 4 and scale 2 gives width (50 +
        /// 8) * 2 = 116. An empty label leaves the size unchanged.
        /// </summary>
        public virtual void ResizeToText()
        {
            if (this.text != "")
            {
                Vector2 textSize = this.font.MeasureString(this.text);
                this.boundary.Width = (int) ((textSize.X + this.widthMargin + this.widthMargin) * this.scale);
                this.boundary.Height = (int) (textSize.Y * this.scale);
            }
        }

        ~GUIObject()
        {
        }

        /// <summary>
        /// Gates hit testing and chooses between the active and inactive color sets in Draw.
        /// </summary>
        public virtual bool Active { get; set; }

        public virtual bool Activated { get; set; }

        public virtual bool DrawCentered { get; set; }

        public virtual GUICommand GeneralCommand { get; set; }

        public virtual GUICommand LeftClickCommand { get; set; }

        public virtual GUICommand RightClickCommand { get; set; }

        public virtual GUICommand MiddleClickCommand { get; set; }

        /// <summary>
        /// Chooses the highlighted colors in Draw, but only while Active is true.
        /// </summary>
        public bool HasFocus { get; set; }

        public bool Show { get; set; }

        public int Index { get; set; }

        /// <summary>
        /// Also supplies the texture for all rectangle fills in Draw, so null turns every
        /// background off.
        /// </summary>
        public Texture2D BackGroundImage
        {
            get
            {
                return this.sprite;
            }
            set
            {
                this.sprite = value;
            }
        }

        public virtual SpriteFont Font
        {
            get
            {
                return this.font;
            }
            set
            {
                this.font = value;
            }
        }

        public virtual Point Location
        {
            get
            {
                return this.boundary.Location;
            }
            set
            {
                this.boundary.Location = value;
            }
        }

        public Rectangle Boundary
        {
            get
            {
                return this.boundary;
            }
        }

        public string Label
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }

        public virtual Color SpriteColor
        {
            get
            {
                return this.spriteColor;
            }
            set
            {
                this.spriteColor = value;
            }
        }

        public virtual Color BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }
            set
            {
                this.backgroundColor = value;
            }
        }

        public virtual Color HighlightedBackground
        {
            get
            {
                return this.highlightedBackground;
            }
            set
            {
                this.highlightedBackground = value;
            }
        }

        public virtual Color UnhighlightedTextColor
        {
            get
            {
                return this.unhighlightedTextColor;
            }
            set
            {
                this.unhighlightedTextColor = value;
                // Also updates the current text color, though an active Draw replaces it again on
                // the next frame.
                this.textColor = value;
            }
        }

        public virtual Color HighlightedTextColor
        {
            get
            {
                return this.highlightedTextColor;
            }
            set
            {
                this.highlightedTextColor = value;
            }
        }

        public virtual Color InactiveSpriteColor
        {
            get
            {
                return this.inactiveSpriteColor;
            }
            set
            {
                this.inactiveSpriteColor = value;
            }
        }

        public virtual Color InactiveTextColor
        {
            get
            {
                return this.inactiveTextColor;
            }
            set
            {
                this.inactiveTextColor = value;
            }
        }

        public virtual float Scale
        {
            get
            {
                return this.scale;
            }
            // Multiplies the current size rather than an unscaled base, so setting 2 twice turns
            // 20 by 10 into 40 by 20 and then 80 by 40; integer truncation drops fractions, so 0.5
            // times 15 gives 7.
            set
            {
                this.scale = value;
                this.boundary.Width = (int) (this.boundary.Width * this.scale);
                this.boundary.Height = (int) (this.boundary.Height * this.scale);
            }
        }

        public virtual int Height
        {
            get
            {
                return this.boundary.Height;
            }
            set
            {
                this.boundary.Height = value;
            }
        }

        public virtual int Width
        {
            get
            {
                return this.boundary.Width;
            }
            set
            {
                this.boundary.Width = value;
            }
        }

        public virtual int X
        {
            get
            {
                return this.boundary.X;
            }
            set
            {
                this.boundary.X = value;
            }
        }

        /// <summary>
        /// The panel layout writes this directly to stack items under one another.
        /// </summary>
        public virtual int Y
        {
            get
            {
                return this.boundary.Y;
            }
            set
            {
                this.boundary.Y = value;
            }
        }
    }
}
