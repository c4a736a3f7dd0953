/*
 * Loads a fixed set of fonts, one effect, textures and models from a ContentManager into five
 * public name-keyed dictionaries, then hands them out through lookup methods. Each asset kind
 * handles a missing key its own way: fonts, textures and the ref Model lookup fall back to an
 * entry that LoadContent registered, effects get a fresh BasicEffect, GetModel and GetMusic throw,
 * and the ref Song lookup leaves the caller's value untouched. LoadContent adds no songs, so Music
 * lookups only find entries put into the public dictionary directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ValtaRa
{
    /// <summary>
    /// Static registry of loaded content keyed by short names. LoadContent must run before any
    /// getter, because the fallbacks read the "default" font, the "errorPic" image and the
    /// "errorModel" model that it adds.
    /// </summary>
    public static class AssetManager
    {
        /// <summary>
        /// LoadContent stores Miramonte12 under "default", and both font getters return that entry
        /// for any unknown key.
        /// </summary>
        public static Dictionary<string, SpriteFont> Fonts = new Dictionary<string, SpriteFont>();
        /// <summary>
        /// Only bloomFX is loaded here; a miss in either effect getter builds a new BasicEffect
        /// instead of reading this dictionary.
        /// </summary>
        public static Dictionary<string, Effect> Effects = new Dictionary<string, Effect>();
        /// <summary>
        /// Keys mostly match the file names, but "splash" and "instructions" point at differently
        /// named files, so callers must look up by key, not by path.
        /// </summary>
        public static Dictionary<string, Texture2D> Images = new Dictionary<string, Texture2D>();
        public static Dictionary<string, Model> Models = new Dictionary<string, Model>();
        /// <summary>
        /// Nothing is added here by LoadContent, so GetMusic throws and the ref Song overload does
        /// nothing until entries are added directly.
        /// </summary>
        public static Dictionary<string, Song> Music = new Dictionary<string, Song>();

        #region GetAsset Methods

        /// <summary>
        /// Writes the font for key, or the "default" font; the indexer throws KeyNotFoundException
        /// if LoadContent has not added "default".
        /// </summary>
        public static void GetAsset(string key, ref SpriteFont asset)
        {
            if (Fonts.ContainsKey(key))
                asset = Fonts[key];
            else
                asset = Fonts["default"];
        }

        public static SpriteFont GetFont(string key)
        {
            if (Fonts.ContainsKey(key))
                return Fonts[key];
            else
                return Fonts["default"];
        }

        /// <summary>
        /// Collects only the keys that exist, in key order, and replaces assets with a new array,
        /// so for {"Motorwerk20", "nope", "Motorwerk72"} the result holds 2 fonts and index 1 no
        /// longer lines up with keys[1].
        /// </summary>
        public static void GetAssets(string[] keys, ref SpriteFont[] assets)
        {
            List<SpriteFont> assetList = new List<SpriteFont>();
            foreach (string s in keys)
            {
                if(Fonts.ContainsKey(s))
                {
                    assetList.Add(Fonts[s]);
                }
            }
            assets = assetList.ToArray();
        }

        /// <summary>
        /// On a miss it builds a new BasicEffect on GameManager.device each call; nothing is
        /// cached, so repeated misses create separate effect objects.
        /// </summary>
        public static void GetAsset(string key, ref Effect asset)
        {
            if (Effects.ContainsKey(key))
                asset = Effects[key];
            else
                asset = new BasicEffect(GameManager.device);
        }

        public static Effect GetEffect(string key)
        {
            if (Effects.ContainsKey(key))
                return Effects[key];
            else
                return new BasicEffect(GameManager.device);
        }

        /// <summary>
        /// A miss yields the "errorPic" texture rather than null, so callers get something drawable
        /// once LoadContent has run.
        /// </summary>
        public static void GetAsset(string key, ref Texture2D asset)
        {
            if (Images.ContainsKey(key))
                asset = (Texture2D)Images[key];
            else
                asset = (Texture2D)Images["errorPic"];
        }

        public static Texture2D GetImage(string key)
        {
            if (Images.ContainsKey(key))
                return (Texture2D)Images[key];
            else
                return (Texture2D)Images["errorPic"];
        }

        /// <summary>
        /// Same pattern as the font version: missing keys are skipped, so the array can be shorter
        /// than keys and its indices can shift.
        /// </summary>
        public static void GetAssets(string[] keys, ref Texture2D[] assets)
        {
            List<Texture2D> assetList = new List<Texture2D>();
            foreach (string s in keys)
            {
                if (Images.ContainsKey(s))
                {
                    assetList.Add(Images[s]);
                }
            }
            assets = assetList.ToArray();
        }

        /// <summary>
        /// Unlike GetModel, this overload returns "errorModel" for an unknown key instead of
        /// throwing.
        /// </summary>
        public static void GetAsset(string key, ref Model asset)
        {
            if (Models.ContainsKey(key))
                asset = Models[key];
            else
                asset = Models["errorModel"];
        }

        /// <summary>
        /// Throws with the key in the message instead of using the "errorModel" fallback.
        /// </summary>
        public static Model GetModel(string key)
        {
            if (Models.ContainsKey(key))
                return (Model)Models[key];
            else
                throw (new Exception("Model not found: " + key));
        }

        /// <summary>
        /// Goes through GetModel, so one unknown key throws before assets is assigned and the
        /// caller's array keeps its old value; unlike the font and image versions, no key is
        /// skipped.
        /// </summary>
        public static void GetAssets(string[] keys, ref Model[] assets)
        {
            List<Model> assetList = new List<Model>();
            foreach (string s in keys)
            {
                assetList.Add(GetModel(s));
            }
            assets = assetList.ToArray();
        }

        /// <summary>
        /// On a miss, asset keeps whatever value the caller passed in, which may be null.
        /// </summary>
        public static void GetAsset(string key, ref Song asset)
        {
            if (Music.ContainsKey(key))
                asset = Music[key];
        }

        public static Song GetMusic(string key)
        {
            if (Music.ContainsKey(key))
                return Music[key];
            else
                throw new Exception("Music not found: " + key);
        }


        #endregion

        /// <summary>
        /// Loads the groups in order: fonts, effects, images, models. Any failed Load leaves the
        /// whole method with that exception, and entries added before it stay. Dictionary.Add
        /// throws on a duplicate key, so a second call fails at the first font.
        /// </summary>
        public static void LoadContent(ContentManager content)
        {
            // Load Fonts
            try
            {
                // The file registered as "default" is what every font miss returns.
                Fonts.Add("default", content.Load<SpriteFont>("Fonts\\Miramonte12"));
                Fonts.Add("Motorwerk20", content.Load<SpriteFont>("Fonts\\Motorwerk20"));
                Fonts.Add("Motorwerk40", content.Load<SpriteFont>("Fonts\\Motorwerk40"));
                Fonts.Add("Motorwerk72", content.Load<SpriteFont>("Fonts\\Motorwerk72"));
            }
            catch (Exception e)
            {
                throw e;
            }

            // Load Effects
            try
            {
                Effects.Add("bloomFX", content.Load<Effect>("Effects\\BloomEffect"));
            }
            catch (Exception e)
            {
                throw e;
            }

            // Get sprite textures
            try
            {
                Images.Add("credits", content.Load<Texture2D>("Images\\credits"));
                Images.Add("credits2", content.Load<Texture2D>("Images\\credits2"));
                Images.Add("splash", content.Load<Texture2D>("Images\\splashSybeLix"));
                Images.Add("title", content.Load<Texture2D>("Images\\title"));
                Images.Add("bg0", content.Load<Texture2D>("Images\\bg0"));
                Images.Add("bg1", content.Load<Texture2D>("Images\\bg1"));
                Images.Add("bg2", content.Load<Texture2D>("Images\\bg2"));
                Images.Add("bg3", content.Load<Texture2D>("Images\\bg3"));
                Images.Add("bg4", content.Load<Texture2D>("Images\\bg4"));
                Images.Add("bg5", content.Load<Texture2D>("Images\\bg5"));
                Images.Add("bg6", content.Load<Texture2D>("Images\\bg6"));
                Images.Add("projectileLong", content.Load<Texture2D>("Images\\projectileLong"));
                Images.Add("pixel", content.Load<Texture2D>("Images\\pixel"));
                Images.Add("pixel40", content.Load<Texture2D>("Images\\pixel40"));
                Images.Add("pixel80", content.Load<Texture2D>("Images\\pixel80"));
                // "errorPic" backs every image miss, so this file must load for GetImage and the
                // Texture2D GetAsset to handle unknown keys.
                Images.Add("errorPic", content.Load<Texture2D>("Images\\errorPic"));
                Images.Add("button", content.Load<Texture2D>("Images\\button"));
                Images.Add("btnArrowLeft", content.Load<Texture2D>("Images\\btnArrowLeft"));
                Images.Add("btnArrowRight", content.Load<Texture2D>("Images\\btnArrowRight"));
                Images.Add("hudElements", content.Load<Texture2D>("Images\\hudElements"));
                Images.Add("instructions", content.Load<Texture2D>("Images\\instructionsXbox"));
            }
            catch (Exception e)
            {
                throw e;
            }

            // Load Models 
            try
            {
                Models.Add("player1", content.Load<Model>("Models\\player1"));
                Models.Add("player2", content.Load<Model>("Models\\player2"));
                Models.Add("player3", content.Load<Model>("Models\\player3"));
                Models.Add("player4", content.Load<Model>("Models\\player4"));
                Models.Add("enemy1", content.Load<Model>("Models\\enemy1"));
                Models.Add("enemy2", content.Load<Model>("Models\\enemy2"));
                Models.Add("enemy3", content.Load<Model>("Models\\enemy3"));
                Models.Add("enemy4", content.Load<Model>("Models\\enemy4"));
                Models.Add("enemy5", content.Load<Model>("Models\\enemy5"));
                Models.Add("arena", content.Load<Model>("Models\\arena"));
                Models.Add("projectileWhite", content.Load<Model>("Models\\projectileWhite"));
                // The model GetAsset falls back to this entry for unknown model keys.
                Models.Add("errorModel", content.Load<Model>("Models\\errorModel"));
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
