// Writes every asset the game loads as an .xnb file that MonoGame's DesktopGL runtime reads:
// fonts rendered from a free font, the two effects (GLSL in MGFX form, from Effects.cs), blank
// placeholder pictures, plain placeholder models and silent sounds. The game's build runs it with
// the output Content folder as its one argument.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text;
using StbTrueTypeSharp;

namespace ContentBuilder
{
    /// <summary>
    /// Every asset writer builds its body in a callback and passes it to WriteXnb, which frames it;
    /// so outputFolder must be set before any writer runs.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Each reader name is written after this namespace, so "Texture2DReader" is stored as
        /// "Microsoft.Xna.Framework.Content.Texture2DReader".
        /// </summary>
        const string readerPrefix = "Microsoft.Xna.Framework.Content.";
        /// <summary>
        /// Font files are read from this folder joined to the file name by plain concatenation, so
        /// it keeps its trailing slash; a missing file makes File.ReadAllBytes throw and the run
        /// stops.
        /// </summary>
        const string fontFolder = "/usr/share/fonts/truetype/dejavu/";

        /// <summary>
        /// Set once by Main; WriteXnb joins it with each asset name.
        /// </summary>
        static string outputFolder;

        static int Main(string[] args)
        {
            // Anything other than exactly one argument ends the run with code 1 before any file is
            // written.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: ContentBuilder <output Content folder>");
                return 1;
            }
            outputFolder = args[0];

            WriteFont("Fonts/Miramonte12", "DejaVuSans.ttf", 12);
            WriteFont("Fonts/Motorwerk20", "DejaVuSans-Bold.ttf", 20);
            WriteFont("Fonts/Motorwerk40", "DejaVuSans-Bold.ttf", 40);
            WriteFont("Fonts/Motorwerk72", "DejaVuSans-Bold.ttf", 72);

            // The MGFX bytes are stored unchanged inside the container.
            WriteEffect("Effects/BloomEffect", Effects.Bloom());

            // Full-screen pictures are black; the utility pixels say what they are; the other
            // pictures are plain grey so a reader sees where they are drawn.
            byte[] black = { 0, 0, 0, 255 };
            byte[] grey = { 128, 128, 128, 255 };
            foreach (string name in new[] { "title", "bg0", "bg1", "bg2", "bg3", "bg4", "bg5", "bg6" })
            {
                WriteTexture("Images/" + name, 16, 9, black);
            }
            WriteTexture("Images/splashSybeLix", 16, 16, black);
            // Each of these pixels has all four channels equal, so read as premultiplied colour it
            // is white at that alpha out of 255.
            WriteTexture("Images/pixel", 1, 1, new byte[] { 255, 255, 255, 255 });
            WriteTexture("Images/pixel40", 1, 1, new byte[] { 102, 102, 102, 102 });
            WriteTexture("Images/pixel80", 1, 1, new byte[] { 204, 204, 204, 204 });
            WriteTexture("Images/credits", 600, 400, grey);
            WriteTexture("Images/credits2", 600, 400, new byte[] { 96, 96, 96, 255 });
            WriteTexture("Images/projectileLong", 16, 32, grey);
            WriteTexture("Images/errorPic", 16, 16, grey);
            WriteTexture("Images/button", 32, 16, grey);
            WriteTexture("Images/btnArrowLeft", 16, 16, grey);
            WriteTexture("Images/btnArrowRight", 16, 16, grey);
            // The HUD picture lies over the options screen's help text, so it lets it through.
            WriteTexture("Images/hudElements", 16, 9, new byte[] { 51, 51, 51, 102 });
            WriteTexture("Images/instructionsXbox", 160, 90, grey);

            Models.WriteAll();

            // Each cue gets 100 ms of silence; the two music tracks below get 2000 ms.
            foreach (string cue in new[] { "Space Gun", "Space Gun Spread", "Space Gun Overheat", "HP Low Warning",
                "Arcade Action 03", "Explosion", "Enemy Spawn", "Arcade Power Up 03" })
            {
                WriteSilence("Sounds/" + cue, 100);
            }
            WriteSilence("Sounds/Menu Music", 2000);
            WriteSilence("Sounds/Gameplay Music", 2000);

            return 0;
        }

        #region XNB container

        /// <summary>
        /// Writes the container: header, the type readers, the number of shared resources, then
        /// the body (the primary object followed by the shared resources).
        /// </summary>
        public static void WriteXnb(string assetName, string[] readers, int sharedResources, Action<BinaryWriter> writeBody)
        {
            // The body is built in memory first, because the header needs the total file size
            // before any body byte.
            MemoryStream content = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(content, Encoding.UTF8);
            // BinaryWriter.Write(string) prefixes each name with its own 7-bit length; the int
            // after it is the reader version, here 0.
            Write7BitEncodedInt(writer, readers.Length);
            foreach (string reader in readers)
            {
                writer.Write(readerPrefix + reader);
                writer.Write(0);
            }
            Write7BitEncodedInt(writer, sharedResources);
            // The callback must begin the primary object with a 7-bit reader index counted from 1
            // into readers, since 0 means a null object.
            writeBody(writer);
            // Flushing makes content.Length include everything the callback wrote.
            writer.Flush();

            string path = Path.Combine(outputFolder, assetName + ".xnb");
            // Creates subfolders such as Images or Sounds on first use; existing ones are left as
            // they are.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (BinaryWriter file = new BinaryWriter(File.Create(path)))
            {
                // Magic "XNB", platform 'd', format version 5, flags 0, so the body is stored
                // uncompressed.
                file.Write(new[] { (byte)'X', (byte)'N', (byte)'B', (byte)'d', (byte)5, (byte)0 });
                // The size counts the 6 header bytes and this 4-byte int, so a 100-byte body gives
                // 110.
                file.Write((int)(10 + content.Length));
                file.Write(content.ToArray());
            }
        }

        /// <summary>
        /// Low seven bits come first, and each byte except the last has its high bit set: 300
        /// becomes 0xAC then 0x02.
        /// </summary>
        public static void Write7BitEncodedInt(BinaryWriter writer, int value)
        {
            // Shifting an unsigned value always reaches zero, so a negative input ends after five
            // bytes.
            uint v = (uint)value;
            while (v >= 0x80)
            {
                writer.Write((byte)(v | 0x80));
                v >>= 7;
            }
            writer.Write((byte)v);
        }

        #endregion

        #region Textures and fonts

        /// <summary>
        /// rgba needs at least four bytes; the first four are repeated over every pixel.
        /// </summary>
        static void WriteTexture(string assetName, int width, int height, byte[] rgba)
        {
            byte[] pixels = new byte[width * height * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = rgba[i % 4];
            }
            WriteXnb(assetName, new[] { "Texture2DReader" }, 0, w =>
            {
                // Index 1 is the only reader listed, Texture2DReader.
                Write7BitEncodedInt(w, 1);
                WriteTextureBody(w, width, height, pixels);
            });
        }

        static void WriteTextureBody(BinaryWriter w, int width, int height, byte[] pixels)
        {
            w.Write(0);             // SurfaceFormat.Color
            w.Write(width);
            w.Write(height);
            w.Write(1);             // one mip level
            // The mip level's byte count, 4 per pixel, comes before its data.
            w.Write(pixels.Length);
            w.Write(pixels);
        }

        /// <summary>
        /// Renders characters 32 to 126 at the given pixel height into one texture, white with
        /// the coverage as (premultiplied) alpha; '?' stands in for any other character.
        /// </summary>
        static unsafe void WriteFont(string assetName, string fontFile, int pixelHeight)
        {
            byte[] ttf = File.ReadAllBytes(fontFolder + fontFile);
            // The font bytes are copied to unmanaged memory so stb can keep a raw pointer; it must
            // stay allocated until the last glyph is rendered.
            IntPtr data = Marshal.AllocHGlobal(ttf.Length);
            Marshal.Copy(ttf, 0, data, ttf.Length);

            StbTrueType.stbtt_fontinfo font = new StbTrueType.stbtt_fontinfo();
            StbTrueType.stbtt_InitFont(font, (byte*)data, 0);
            float scale = StbTrueType.stbtt_ScaleForPixelHeight(font, pixelHeight);
            int ascent, descent, lineGap;
            StbTrueType.stbtt_GetFontVMetrics(font, &ascent, &descent, &lineGap);
            // Ascent is in font units; scaled and rounded, it is the baseline's distance in pixels
            // from the top of a line.
            int baseline = (int)Math.Round(ascent * scale);
            int lineSpacing = (int)Math.Round((ascent - descent + lineGap) * scale);

            const int textureWidth = 1024;
            // The coverage buffer starts at 1024 rows, and the height is trimmed once packing is
            // done.
            int textureHeight = 1024;
            byte[] coverage = new byte[textureWidth * textureHeight];

            List<int[]> bounds = new List<int[]>();
            List<int[]> cropping = new List<int[]>();
            List<char> characters = new List<char>();
            List<float[]> kerning = new List<float[]>();

            // Glyphs are packed left to right in rows with a one-pixel gap around each.
            int penX = 1, penY = 1, rowHeight = 0;
            for (int c = 32; c <= 126; c++)
            {
                int advance, leftBearing, x0, y0, x1, y1;
                StbTrueType.stbtt_GetCodepointHMetrics(font, c, &advance, &leftBearing);
                // The box is relative to the baseline, so y0 is negative for parts above it.
                StbTrueType.stbtt_GetCodepointBitmapBox(font, c, scale, scale, &x0, &y0, &x1, &y1);
                int width = x1 - x0, height = y1 - y0;

                // When a glyph and its gap would pass the right edge, packing moves below the
                // tallest glyph of the current row.
                if (penX + width + 1 > textureWidth)
                {
                    penX = 1;
                    penY += rowHeight + 1;
                    rowHeight = 0;
                }
                // The row stride passed to stb is textureWidth, so the glyph is drawn straight
                // into the shared atlas at the pen position.
                fixed (byte* target = &coverage[penY * textureWidth + penX])
                {
                    StbTrueType.stbtt_MakeCodepointBitmap(font, target, width, height, textureWidth, scale, scale, c);
                }

                characters.Add((char)c);
                bounds.Add(new[] { penX, penY, width, height });
                // The offset places the glyph in the line box: with baseline 10 and y0 -9 its top
                // sits 1 pixel below the line's top.
                cropping.Add(new[] { x0, baseline + y0, width, height });
                // Bearings stay 0 and the middle value is the rounded advance, so the pen moves by
                // exactly the advance after each character.
                kerning.Add(new[] { 0f, (float)Math.Round(advance * scale), 0f });

                penX += width + 1;
                rowHeight = Math.Max(rowHeight, height);
            }
            Marshal.FreeHGlobal(data);

            // Keeps only the rows used, plus the bottom gap.
            textureHeight = penY + rowHeight + 1;
            byte[] pixels = new byte[textureWidth * textureHeight * 4];
            for (int i = 0; i < textureWidth * textureHeight; i++)
            {
                // Every channel gets the coverage, giving white in premultiplied form.
                pixels[i * 4] = pixels[i * 4 + 1] = pixels[i * 4 + 2] = pixels[i * 4 + 3] = coverage[i];
            }

            const string framework = ", MonoGame.Framework]]";
            // Indices written in the body count from 1 in this order: 2 is the Rectangle list, 4
            // the char list, 6 the Vector3 list, 8 SpriteFontReader.
            string[] readers =
            {
                "Texture2DReader",
                "ListReader`1[[Microsoft.Xna.Framework.Rectangle" + framework, "RectangleReader",
                "ListReader`1[[System.Char, mscorlib]]", "CharReader",
                "ListReader`1[[Microsoft.Xna.Framework.Vector3" + framework, "Vector3Reader",
                "SpriteFontReader"
            };
            WriteXnb(assetName, readers, 0, w =>
            {
                Write7BitEncodedInt(w, 8);      // SpriteFontReader
                Write7BitEncodedInt(w, 1);      // the texture
                WriteTextureBody(w, textureWidth, textureHeight, pixels);
                writeRectangles(w, bounds);
                writeRectangles(w, cropping);
                Write7BitEncodedInt(w, 4);
                w.Write(characters.Count);
                foreach (char c in characters)
                {
                    // With the writer's UTF-8 encoding, each of the characters 32 to 126 takes one
                    // byte.
                    w.Write(c);
                }
                w.Write(lineSpacing);
                w.Write(0f);                    // spacing
                Write7BitEncodedInt(w, 6);
                w.Write(kerning.Count);
                foreach (float[] k in kerning)
                {
                    w.Write(k[0]);
                    w.Write(k[1]);
                    w.Write(k[2]);
                }
                // True marks that a default character follows.
                w.Write(true);
                w.Write('?');
            });
        }

        static void writeRectangles(BinaryWriter w, List<int[]> rectangles)
        {
            // 2 selects the Rectangle list reader; each rectangle follows as four ints: x, y,
            // width, height.
            Write7BitEncodedInt(w, 2);
            w.Write(rectangles.Count);
            foreach (int[] r in rectangles)
            {
                foreach (int value in r)
                {
                    w.Write(value);
                }
            }
        }

        #endregion

        #region Effects and sounds

        public static void WriteEffect(string assetName, byte[] mgfx)
        {
            WriteXnb(assetName, new[] { "EffectReader" }, 0, w =>
            {
                // Index 1 is EffectReader; the MGFX length precedes its bytes.
                Write7BitEncodedInt(w, 1);
                w.Write(mgfx.Length);
                w.Write(mgfx);
            });
        }

        /// <summary>
        /// Silent 16-bit mono PCM at 44100 Hz.
        /// </summary>
        static void WriteSilence(string assetName, int milliseconds)
        {
            const int sampleRate = 44100;
            // Multiplying before dividing keeps whole samples: 100 ms gives 4410 samples, so 8820
            // bytes.
            int bytes = sampleRate * milliseconds / 1000 * 2;
            WriteXnb(assetName, new[] { "SoundEffectReader" }, 0, w =>
            {
                Write7BitEncodedInt(w, 1);
                // The 18 bytes counted here are the seven format fields that follow.
                w.Write(18);                    // WAVEFORMATEX
                w.Write((short)1);              // PCM
                w.Write((short)1);              // mono
                w.Write(sampleRate);
                w.Write(sampleRate * 2);        // bytes per second
                w.Write((short)2);              // block align
                w.Write((short)16);             // bits per sample
                // No extra format bytes follow.
                w.Write((short)0);
                w.Write(bytes);
                // Zero is silence for signed 16-bit samples.
                w.Write(new byte[bytes]);
                w.Write(0);                     // loop start
                // Two bytes per sample, so 8820 bytes loop over 4410 samples.
                w.Write(bytes / 2);             // loop length, in samples
                w.Write(milliseconds);
            });
        }

        #endregion
    }
}
