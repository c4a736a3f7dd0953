using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa
{
    /// <summary>
    /// Screen and display settings shared by every state. The screen starts at the built-in
    /// 1280 by 720; the title-safe area is the part of it a television is sure to show, where
    /// the HUD is drawn, and the options menu can move and widen it.
    /// </summary>
    public static class Definitions
    {
        /// <summary>
        /// Each side of the title-safe area stays this share of the screen inside its edge.
        /// </summary>
        const float titleSafeMargin = 0.05f;

        public static int ScreenWidth { get; private set; }
        public static int ScreenHeight { get; private set; }

        public static int TitleSafeX { get; set; }
        public static int TitleSafeY { get; set; }
        public static int TitleSafeWidth { get; set; }
        public static int TitleSafeHeight { get; set; }

        public static bool VSync { get; set; }
        public static bool FullScreen { get; set; }
        public static bool BloomEffect { get; set; }

        /// <summary>
        /// The display modes the adapter offers, as GameManager chose them.
        /// </summary>
        static List<DisplayMode> displayModes = new List<DisplayMode>();

        static Definitions()
        {
            SetScreenDimensions(1280, 720);
        }

        /// <summary>
        /// Sets the screen size and places the title-safe area inside it.
        /// </summary>
        public static void SetScreenDimensions(int width, int height)
        {
            ScreenWidth = width;
            ScreenHeight = height;

            TitleSafeX = (int)(width * titleSafeMargin);
            TitleSafeY = (int)(height * titleSafeMargin);
            TitleSafeWidth = width - TitleSafeX * 2;
            TitleSafeHeight = height - TitleSafeY * 2;
        }

        public static void SetDisplayModes(List<DisplayMode> displayModes)
        {
            Definitions.displayModes = displayModes;
        }
    }
}
