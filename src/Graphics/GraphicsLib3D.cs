/*
 * Steps a color by one increment per call around a loop of hues, for either a Vector3 with 0 to 1
 * channels or a byte Color. Each overload loads the input into the shared scratch object c1. It
 * then picks one channel to move from threshold checks on the input, adds that step, and writes
 * the result back through the ref argument. Fed its own result each time, a color starting at
 * (max, 0, 0) goes through these phases: green rises, red falls, blue rises, green falls, red
 * rises, blue falls, and then the loop starts again.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Graphics
{    
    // Usefull rendering functions

    public static class GraphicsLib3D
    {
        /// <summary>
        /// Level that red and green must reach before the Vector3 overload turns; blue must reach 1
        /// instead. Only RGBMax changes this value, and the Color overload does not read it.
        /// </summary>
        static float max = 0.8f;
        /// <summary>
        /// Byte level for red and green in the Color overload, where blue must reach 255 instead;
        /// setting RGBMax leaves it unchanged.
        /// </summary>
        static byte colorMax = 200;

        public static float RGBMax
        {
            get { return max; }
            // Values outside 0 to 1 are clamped, so setting 1.5 stores 1.
            set { max = MathHelper.Clamp(value, 0f, 1f); }
        }

        /// <summary>
        /// Both overloads share these as scratch: temp holds the step to add and c1 the color being
        /// stepped. Each call clears temp and reloads c1 first, so nothing carries over between
        /// calls.
        /// </summary>
        static rgb temp = new rgb();
        static rgb c1 = new rgb();

        /// <summary>
        /// Mutable float triple used as working storage, on a 0 to 1 scale when loaded from a
        /// Color.
        /// </summary>
        private class rgb
        {
            public float r;
            public float g;
            public float b;

            public rgb() { Clear(); }

            public rgb(Color color)
            {
                r = color.R / 255f;
                g = color.G / 255f;
                b = color.B / 255f;
            }

            public rgb(Vector3 color)
            {
                r = color.X;
                g = color.Y;
                b = color.Z;
            }

            public Vector3 GetVector() { return new Vector3(r, g, b); }
            public void SetVector(Vector3 color)
            {
                r = color.X;
                g = color.Y;
                b = color.Z;
            }
            
            /// <summary>
            /// Rounds to the nearest level, so 0.5 becomes 128.
            /// </summary>
            public Color GetColor() { return new Color((int)(r*255f + 0.5f),(int)(g*255f + 0.5f),(int)(b*255f + 0.5f)); }
            public void SetColor(Color color)
            {
                r = color.R / 255f;
                g = color.G / 255f;
                b = color.B / 255f;
            }

            public void Clear()
            {
                r = g = b = 0f;
            }

            public void White()
            {
                r = g = b = 1f;
            }
        }
        
        // Compute RGB from a color increasing in value by growth, looping back to [1,0,0] when [0,0,1] is reached        
        public static void SimpleColorCycling(float growth, ref Vector3 color)
        {
            // A growth of 0.5 is cut to 0.2, the largest step a channel can take per call.
            growth = MathHelper.Clamp(growth, 0.0001f, 0.2f);         

            temp.Clear();
            c1.SetVector(color);

            // The three checks run in order, and a later match replaces the step set by an earlier
            // one; that is how corners are turned. At (0.8, 0.8, 0) this check picks +green, but
            // the next check overrides it with -red. Only one channel moves per call.
            if (color.X >= max)
            {
                if (color.Z > 0f)
                {
                    temp.r = 0f;
                    temp.g = 0f;
                    temp.b = -growth;
                }
                else
                {
                    temp.r = 0f;
                    temp.g = growth;
                    temp.b = 0f;
                }
            }
            if (color.Y >= max)
            {
                if (color.X > 0f)
                {
                    temp.r = -growth;
                    temp.g = 0f;
                    temp.b = 0f;
                }
                else
                {
                    temp.r = 0f;
                    temp.g = 0f;
                    temp.b = growth;
                }
            }
            // Blue has to reach 1 rather than max. The X < max test keeps this check from
            // overriding the blue decrease that starts once red is back at max.
            if (color.Z >= 1 && color.X < max)
            {
                if (color.Y > 0)
                {
                    temp.r = 0f;
                    temp.g = -growth;
                    temp.b = 0f;
                }
                else
                {
                    temp.r = growth;
                    temp.g = 0f;
                    temp.b = 0f;
                }
            }
            
            // Steps are added without clamping, so a channel can pass a threshold by up to one
            // step. With growth 0.2 from (0.8, 0, 0), green goes 0.2, 0.4, 0.6, 0.8, then red
            // starts falling.
            c1.r += temp.r;
            c1.g += temp.g;
            c1.b += temp.b;
            
            color = c1.GetVector();
        }

        public static void SimpleColorCycling(float growth, ref Color color)
        {
            // A byte channel moves by at least one level, the smallest step it can keep.
            growth = MathHelper.Clamp(growth, 1f / 255f, 0.2f);

            temp.Clear();
            // Byte channels are converted to 0 to 1, stepped, then rounded back to bytes by
            // GetColor.
            c1.SetColor(color);

            // Same decision order as the Vector3 overload, but the input bytes are tested against
            // colorMax, and blue needs a full 255.
            if (color.R >= colorMax)
            {
                if (color.B > 0)
                {
                    temp.r = 0f;
                    temp.g = 0f;
                    temp.b = -growth;
                }
                else
                {
                    temp.r = 0f;
                    temp.g = growth;
                    temp.b = 0f;
                }
            }
            if (color.G >= colorMax)
            {
                if (color.R > 0)
                {
                    temp.r = -growth;
                    temp.g = 0f;
                    temp.b = 0f;
                }
                else
                {
                    temp.r = 0f;
                    temp.g = 0f;
                    temp.b = growth;
                }
            }
            if (color.B >= 255 && color.R < colorMax)
            {
                if (color.G > 0)
                {
                    temp.r = 0f;
                    temp.g = -growth;
                    temp.b = 0f;
                }
                else
                {
                    temp.r = growth;
                    temp.g = 0f;
                    temp.b = 0f;
                }
            }

            c1.r += temp.r;
            c1.g += temp.g;
            c1.b += temp.b;

            // GetColor rounds back to bytes. With growth 1/255 and green at 100, c1.g becomes
            // 101/255 and rounds to 101, so the channel moves one level per call.
            color = c1.GetColor();
        }
    }
}
