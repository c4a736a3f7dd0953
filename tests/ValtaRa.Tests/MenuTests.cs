/*
 * Drives the running game through its menus with simulated key presses, then checks the results by
 * reading state back from the game and by counting coloured pixels in captured screens. Every test
 * shares one TestGame and starts with ToMainMenu, so each begins at the main menu wherever the
 * previous test left off. Yellow and Red sort pixels by channel thresholds, and Count tallies the
 * matches in a frame, so assertions compare against lower bounds or zero rather than exact images.
 * Private sound and menu fields are read through TestGame.Field.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using ValtaRa.Gameplay;
using ValtaRa.MenuSystem;
using Xunit;

namespace ValtaRa.Tests
{
    /// <summary>
    /// The menus as a player uses them with the keyboard, in the running game.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// The same instance serves every test in the class, so the mute setting and HUD bounds a
        /// test changes are put back before it ends.
        /// </summary>
        readonly TestGame game = TestGame.Instance;

        /// <summary>
        /// Counts the pixels of a captured frame that satisfy match; callers test the result
        /// against a threshold, which tolerates small rendering differences.
        /// </summary>
        public static int Count(Color[] screen, Func<Color, bool> match)
        {
            return screen.Count(match);
        }

        /// <summary>
        /// Bright red and green with little blue: (255, 230, 40) passes, (255, 230, 90) fails on
        /// blue.
        /// </summary>
        public static bool Yellow(Color c) { return c.R > 200 && c.G > 200 && c.B < 80; }
        /// <summary>
        /// Strong red only: (220, 50, 50) passes, (220, 70, 0) fails on green.
        /// </summary>
        public static bool Red(Color c) { return c.R > 200 && c.G < 60 && c.B < 60; }

        /// <summary>
        /// Reads SoundMgr's private static SoundEffectInstance field of the given name and returns
        /// its playback state.
        /// </summary>
        static SoundState music(string name)
        {
            return TestGame.Field<SoundEffectInstance>(typeof(SoundMgr), name).State;
        }

        [Fact]
        public void Start_ShowsTheSplashForFiveSeconds_ThenAMessage_ThenTheMenuWithItsMusic()
        {
            // Checks how many fonts, effects, images and models AssetManager holds once start-up
            // has finished, before any screen is examined.
            Assert.Equal((4, 1, 21, 12), (AssetManager.Fonts.Count, AssetManager.Effects.Count, AssetManager.Images.Count, AssetManager.Models.Count));
            // The splash must last five seconds, with 0.2 seconds allowed for frame timing.
            Assert.InRange(game.StartUpSeconds, 5.0, 5.2);
            // The splash has no yellow, while the message after it needs over 500 yellow pixels
            // and no red.
            Assert.Equal(0, Count(game.SplashScreen, Yellow));
            Assert.True(Count(game.StartUpMessageScreen, Yellow) > 500);
            Assert.Equal(0, Count(game.StartUpMessageScreen, Red));

            game.ToMainMenu();
            // One frame is run after reaching the menu, before the screen is captured.
            game.Frames(1, true);
            Color[] menu = game.Screen("main-menu");
            Assert.True(Count(menu, Red) > 5000);
            Assert.True(Count(menu, Yellow) > 500);
            Assert.Equal(SoundState.Playing, music("menuMusic"));
        }

        [Fact]
        public void MainMenu_MovesOneItemPerPressAndWraps_AndBuyGameSaysWhyItCannotBuy()
        {
            game.ToMainMenu();
            Assert.Equal("New Game", game.Focused.Label);
            // Down and S each move the focus one item forward; W and Up each move it one back.
            game.Press(Keys.Down);
            Assert.Equal("Instructions", game.Focused.Label);
            game.Press(Keys.S);
            Assert.Equal("Options", game.Focused.Label);
            game.Press(Keys.W);
            game.Press(Keys.Up);
            Assert.Equal("New Game", game.Focused.Label);
            // Up from the first item wraps to Buy Game, and one more Up reaches Exit Program, so
            // Buy Game is the last item.
            game.Press(Keys.Up);
            Assert.Equal("Buy Game", game.Focused.Label);
            game.Press(Keys.Up);
            Assert.Equal("Exit Program", game.Focused.Label);
            // Down brings the focus back to Buy Game, which Enter then activates.
            game.Press(Keys.Down);

            game.Press(Keys.Enter);
            Assert.True(MessageSys.Show);
            Assert.Equal("You must be signed in to Xbox Live to purchase game.", MessageSys.Message);
            Assert.True(Count(game.Screen("buy-game"), Yellow) > 500);
            // The message is still up after 14 frames with a step argument of 250 and is gone two
            // frames later, which places its timeout between those two points.
            game.Frames(14, true, 250);
            Assert.True(MessageSys.Show);
            game.Frames(2, true, 250);
            Assert.False(MessageSys.Show);
        }

        [Fact]
        public void Instructions_CentresThePictureAtThreeQuartersOfTheWidth_AndEscapeReturns()
        {
            game.ToMainMenu();
            game.Choose("Instructions");
            Assert.IsType<InstructionsMenuState>(game.Menu);
            game.Frames(1, true);
            Color[] screen = game.Screen("instructions");
            // The capture is row-major and 1280 wide, so (640, 360) is index 360 * 1280 + 640 =
            // 461440.
            Func<int, int, Color> at = (x, y) => screen[y * 1280 + x];
            // 960 wide from x = 160; the 16:9 picture is 540 high from y = 90.
            Assert.Equal(128, at(640, 360).R);
            // The box spans x 160 to 1120 and y 90 to 630; (165, 95) and (1115, 625) lie just
            // inside its corners.
            Assert.Equal(128, at(165, 95).R);
            Assert.Equal(128, at(1115, 625).R);
            // Just left of, right of and above the box the red channel is 0.
            Assert.Equal(0, at(150, 360).R);
            Assert.Equal(0, at(1130, 360).R);
            Assert.Equal(0, at(640, 80).R);

            game.Press(Keys.Escape);
            Assert.IsType<MainMenuState>(game.Menu);
        }

        [Fact]
        public void Options_MuteMusicTogglesAndRemembers_AndTheHudAreaMovesWithinBounds()
        {
            game.ToMainMenu();
            game.Choose("Options");
            // The first item both mutes and relabels itself, and the new label is still there
            // after leaving and re-entering Options.
            game.Choose("Mute Music");
            Assert.True(SoundMgr.MusicMuted);
            Assert.Equal("Unmute Music", game.MenuItems[0].Label);
            game.Press(Keys.Escape);
            Assert.IsType<MainMenuState>(game.Menu);

            game.Choose("Options");
            Assert.Equal("Unmute Music", game.MenuItems[0].Label);
            game.Choose("Unmute Music");
            Assert.False(SoundMgr.MusicMuted);
            Assert.Equal("Mute Music", game.MenuItems[0].Label);

            // The title-safe values are saved first, so the moves below can be checked as offsets
            // from them.
            int x = Definitions.TitleSafeX, y = Definitions.TitleSafeY, width = Definitions.TitleSafeWidth;
            try
            {
                game.Press(Keys.Down);
                // Yellow count before the HUD adjuster opens; showing item 2 must add over 2000
                // yellow pixels.
                int before = Count(game.Screen("options"), Yellow);
                game.Choose("Adjust HUD for TV");
                Assert.True(game.MenuItems[2].Show);
                Assert.True(Count(game.Screen("options-hud"), Yellow) > before + 2000);
                // Per the assertion below, NumPad6 moves X right by 4, NumPad2 moves Y down by 4
                // and the X key narrows the width by 4.
                game.Press(Keys.NumPad6);
                game.Press(Keys.NumPad2);
                game.Press(Keys.X);
                Assert.Equal((x + 4, y + 4, width - 4), (Definitions.TitleSafeX, Definitions.TitleSafeY, Definitions.TitleSafeWidth));
                // Y widens by 4 and NumPad8 moves up by 4, undoing the earlier width and Y
                // changes.
                game.Press(Keys.Y);
                game.Press(Keys.NumPad8);
                Assert.Equal((y, width), (Definitions.TitleSafeY, Definitions.TitleSafeWidth));
                // Enough presses to reach 0 plus three spare; with x = 64 that is 19 presses, and
                // X must stop at 0 instead of going negative.
                for (int i = 0; i < x / 4 + 3; i++)
                {
                    game.Press(Keys.NumPad4);
                }
                Assert.Equal(0, Definitions.TitleSafeX);
                // Likewise, spare presses past a width of 1280 leave it clamped at 1280.
                for (int i = 0; i < (1280 - width) / 4 + 3; i++)
                {
                    game.Press(Keys.Y);
                }
                Assert.Equal(1280, Definitions.TitleSafeWidth);

                // The first Escape only closes the HUD adjuster within Options; a second one
                // returns to the main menu.
                game.Press(Keys.Escape);
                Assert.IsType<OptionsMenuState>(game.Menu);
                Assert.False(game.MenuItems[2].Show);
                game.Press(Keys.Escape);
                Assert.IsType<MainMenuState>(game.Menu);
            }
            finally
            {
                // Runs even when an assertion above throws, so later tests get a 1280 by 720
                // screen.
                Definitions.SetScreenDimensions(1280, 720);
            }
        }

        [Fact]
        public void Scores_ListTheTableHighestFirst_AndEscapeReturns()
        {
            game.ToMainMenu();
            game.Choose("Scores");
            Assert.IsType<ScoresState>(game.Menu);

            // The stored table itself must already be in descending score order.
            PlayerScore[] table = Scores.GetScores();
            Assert.Equal(table.OrderByDescending(s => s.Score).Select(s => s.Score), table.Select(s => s.Score));
            string[] rows = game.MenuItems.Select(item => item.Label).ToArray();
            // Each entry becomes two menu items, name then score text, in table order.
            Assert.Equal(table.SelectMany(s => new[] { s.Name, s.Score.ToString() }), rows);
            Assert.Contains("Zorbo", rows);

            game.Press(Keys.Escape);
            Assert.IsType<MainMenuState>(game.Menu);
        }

        [Fact]
        public void Credits_AlternateTheirPagesEveryFiveSeconds_AndEscapeReturns()
        {
            game.ToMainMenu();
            game.Choose("Credits");
            Assert.IsType<CreditsState>(game.Menu);
            // Reads the private showPage2 flag: false on entry, true after five seconds, false
            // again after ten.
            Assert.False(TestGame.Field<bool>(game.Menu, "showPage2"));
            game.Seconds(5);
            Assert.True(TestGame.Field<bool>(game.Menu, "showPage2"));
            game.Seconds(5);
            Assert.False(TestGame.Field<bool>(game.Menu, "showPage2"));

            game.Press(Keys.Escape);
            Assert.IsType<MainMenuState>(game.Menu);
        }
    }
}
