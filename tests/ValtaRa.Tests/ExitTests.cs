using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using ValtaRa.Gameplay;
using Xunit;

namespace ValtaRa.Tests
{
    /// <summary>
    /// The game program itself, started as a player starts it and driven with real key presses.
    /// </summary>
    public class ExitTests
    {
        static readonly string home = Path.Combine(Path.GetTempPath(), "ValtaRa.Home-" + Environment.ProcessId);
        static readonly string saveFile = Path.Combine(home, ".local", "share", "ValtaRa", "SaveDevice", "Save Container", "GeoBots.sav");
        static readonly XmlSerializer serializer = new XmlSerializer(typeof(PlayerScore[]));

        static void key(string name)
        {
            TestGame.xdotool("keydown " + name);
            Thread.Sleep(250);
            TestGame.xdotool("keyup " + name);
            Thread.Sleep(250);
        }

        /// <summary>
        /// Starts the program, waits out the splash, chooses Exit Program (two up from New Game,
        /// past Buy Game) and returns what it wrote to its error output once it has ended.
        /// </summary>
        static string startAndExit()
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "ValtaRa.dll")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardError = true,
                RedirectStandardOutput = true
            };
            start.Environment["HOME"] = home;
            using (Process game = Process.Start(start))
            {
                Thread.Sleep(12000);
                key("Up");
                key("Up");
                key("Return");
                Assert.True(game.WaitForExit(30000), "the game did not end");
                string errors = game.StandardError.ReadToEnd();
                Assert.Equal(0, game.ExitCode);
                return errors;
            }
        }

        static PlayerScore[] saved()
        {
            using (FileStream file = File.OpenRead(saveFile))
            {
                return (PlayerScore[])serializer.Deserialize(file);
            }
        }

        [Fact]
        public void ExitProgram_SavesTheTable_EndsCleanly_AndTheNextStartReadsItBack()
        {
            Assert.Equal("", startAndExit());
            PlayerScore[] table = saved();
            Assert.Equal(new PlayerScore("Zorbo", 10000), table[0]);
            Assert.Equal(new PlayerScore("Jessa", 1000), table[9]);

            table[0] = new PlayerScore("Kept", 50000);
            using (FileStream file = File.Create(saveFile))
            {
                serializer.Serialize(file, table);
            }

            Assert.Equal("", startAndExit());
            Assert.Equal(new PlayerScore("Kept", 50000), saved()[0]);
        }
    }
}
