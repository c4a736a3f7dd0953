using System;
using System.IO;
using System.Resources;
using System.Xml.Serialization;
using EasyStorage;
using ValtaRa.Gameplay;

namespace ValtaRa
{
    /// <summary>
    /// Static wrapper around one EasyStorage save device that holds the high score table as a
    /// serialized PlayerScore array.
    /// </summary>
    public static class XboxFileIO
    {
        private static IAsyncResult result;
        private static IAsyncSaveDevice saveDevice;
        static string fileName = "GeoBots.sav";
        static string containerName = "Save Container";
        public static bool Initialized = false;

        public static bool ScoresLoaded { get; private set; }

        public static bool ScoresSaved { get; private set; }

        /// <summary>
        /// Throws if called before Initialize, because saveDevice is still null then.
        /// </summary>
        public static bool CheckSaveDeviceReadiness()
        {
            if (saveDevice.IsReady)
            {
                return true;
            }
            return false;
        }

        // call in Game1.LoadContent()
        public static SharedSaveDevice Initialize()
        {
            ScoresLoaded = false;
            ScoresSaved = false;

            EasyStorageSettings.SetSupportedLanguages(EasyStorage.Language.English);
            SharedSaveDevice device = new SharedSaveDevice();
            saveDevice = device;

            // fired when the user cancels the device selector
            device.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            // fired when the user selects a device, then disconnects it without selecting another device
            device.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            // prompt the user for a save device
            device.PromptForDevice();

            // Set only after the prompt is issued; the device may still not be ready, so callers
            // also test IsReady.
            Initialized = true;

            return device;
        }

        /// <summary>
        /// Does nothing until a device is both initialized and ready, so scores set earlier are not
        /// written.
        /// </summary>
        public static void SaveScores()
        {
            if (!Initialized)
            {
                return;
            }

            if (saveDevice.IsReady)
            {
                // Captured now so the asynchronous save writes this snapshot rather than later
                // changes.
                PlayerScore[] scores = Scores.GetScores();

                if (saveDevice.FileExists(containerName, fileName))
                {
                    // Removed first so the new XML never overwrites a longer old file and leaves
                    // trailing data.
                    saveDevice.Delete(containerName, fileName);
                }

                // Save your stuff
                saveDevice.SaveAsync(containerName, fileName, stream =>
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PlayerScore[]));
                        serializer.Serialize(writer, scores);
                    }
                });

                // Marks that a save was queued, not that it finished, since SaveAsync returns
                // before writing.
                ScoresSaved = true;
            }
        }

        public static void LoadScores()
        {
            if (!Initialized)
            {
                return;
            }

            if (saveDevice.IsReady)
            {
                // The second parameter is the name of the file in our container
                if (!saveDevice.FileExists(containerName, fileName))
                {
                    // if file doesn't exist, create it and save the default scores to set up the XML structure of the file
                    SaveScores();
                }

                saveDevice.LoadAsync(containerName, fileName, stream =>
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PlayerScore[]));
                        Scores.SetScores((PlayerScore[])serializer.Deserialize(reader));
                    }
                });

                // Set when the load is queued; Scores.SetScores runs later from the callback.
                ScoresLoaded = true;
            }
        }
    }
}
