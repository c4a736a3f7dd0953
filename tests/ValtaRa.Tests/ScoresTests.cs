/*
 * Checks the high-score table kept by Scores and its round trip through XboxFileIO to a save
 * device rooted in a temporary folder. ScoresTests rewrites the table and restores it in a finally
 * block. SaveDeviceTests captures the table, root path, private saveDevice field and XboxFileIO
 * flags in field initialisers, which run for each test because xUnit makes a new instance per
 * test, and Dispose writes them back.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using EasyStorage;
using ValtaRa.Gameplay;
using Xunit;

namespace ValtaRa.Tests
{
    public class ScoresTests
    {
        static PlayerScore[] table(params int[] scores)
        {
            // Names the entries P0, P1, and so on, keeping the scores in the order given.
            return scores.Select((s, i) => new PlayerScore("P" + i, s)).ToArray();
        }

        [Fact]
        public void AddScore_KeepsTheTenBestHighestFirst()
        {
            PlayerScore[] before = Scores.GetScores();
            try
            {
                Scores.SetScores(table(100, 90, 80, 70, 60, 50, 40, 30, 20, 10));

                // 65 goes in after 70, and the lowest, 10, drops off so ten entries remain.
                Scores.AddScore("New", 65);
                Assert.Equal(new[] { 100, 90, 80, 70, 65, 60, 50, 40, 30, 20 }, Scores.GetScores().Select(s => s.Score));
                Assert.Equal("New", Scores.GetScores()[4].Name);

                // 5 is below the last entry, 20, so it is not kept.
                Scores.AddScore("Low", 5);
                Assert.DoesNotContain(Scores.GetScores(), s => s.Name == "Low");

                // 500 takes the top, pushing 100 and 90 down to positions 1 and 2.
                Scores.AddScore("Top", 500);
                Assert.Equal("Top", Scores.GetScores()[0].Name);
                Assert.Equal(90, Scores.GetScores()[2].Score);
            }
            finally
            {
                Scores.SetScores(before);
            }
        }
    }

    /// <summary>
    /// The table saved and loaded through XboxFileIO, on the save device in a folder of its own.
    /// Each test puts back the table, the save folder and the device that the game's XboxFileIO had.
    /// </summary>
    public sealed class SaveDeviceTests : System.IDisposable
    {
        /// <summary>
        /// The folder name includes the process ID, so separate test processes do not share save
        /// files.
        /// </summary>
        public static readonly string SaveRoot = Path.Combine(Path.GetTempPath(), "ValtaRa.Tests-" + System.Environment.ProcessId);

        readonly PlayerScore[] before = Scores.GetScores();
        readonly string rootPath = SharedSaveDevice.RootPath;
        /// <summary>
        /// Read by reflection so that Dispose can put the original device back.
        /// </summary>
        readonly object saveDevice = TestGame.Field<object>(typeof(XboxFileIO), "saveDevice");
        readonly bool initialized = XboxFileIO.Initialized;
        readonly bool scoresLoaded = XboxFileIO.ScoresLoaded;
        readonly bool scoresSaved = XboxFileIO.ScoresSaved;

        public void Dispose()
        {
            Scores.SetScores(before);
            SharedSaveDevice.RootPath = rootPath;
            // The private field and the property setters are reached through reflection.
            typeof(XboxFileIO).GetField("saveDevice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, saveDevice);
            XboxFileIO.Initialized = initialized;
            typeof(XboxFileIO).GetProperty("ScoresLoaded").SetValue(null, scoresLoaded);
            typeof(XboxFileIO).GetProperty("ScoresSaved").SetValue(null, scoresSaved);
        }

        [Fact]
        public void SavedTable_IsReadBackAsItWas()
        {
            SharedSaveDevice.RootPath = SaveRoot;
            SharedSaveDevice device = XboxFileIO.Initialize();
            Assert.True(XboxFileIO.CheckSaveDeviceReadiness());

            PlayerScore[] saved = Enumerable.Range(0, 10).Select(i => new PlayerScore("Name" + i, 1000 - i)).ToArray();
            Scores.SetScores(saved);
            XboxFileIO.SaveScores();
            // Blanks the table with ten null entries, so the check below can only pass if the load
            // fills it.
            Scores.SetScores(new PlayerScore[10]);

            XboxFileIO.LoadScores();
            device.FileExists("Save Container", "GeoBots.sav");     // waits for the load

            Assert.True(XboxFileIO.ScoresLoaded);
            // Assert.Equal compares the arrays element by element, so equality of PlayerScore
            // decides the match.
            Assert.Equal(saved, Scores.GetScores());
        }

        [Fact]
        public void FirstLoad_WithNoFile_WritesTheCurrentTableAndKeepsIt()
        {
            SharedSaveDevice.RootPath = SaveRoot;
            // Deleting the folder ensures that no save file exists before the first load.
            if (Directory.Exists(SaveRoot))
            {
                Directory.Delete(SaveRoot, true);
            }
            SharedSaveDevice device = XboxFileIO.Initialize();
            PlayerScore[] current = Enumerable.Range(0, 10).Select(i => new PlayerScore("Default" + i, 100 - i)).ToArray();
            Scores.SetScores(current);

            // With no file present, LoadScores writes the current table out, leaves it unchanged
            // and sets ScoresSaved.
            XboxFileIO.LoadScores();

            Assert.True(device.FileExists("Save Container", "GeoBots.sav"));
            Assert.Equal(current, Scores.GetScores());
            Assert.True(XboxFileIO.ScoresSaved);
        }
    }
}
