// Replacement for the EasyStorage save-device library, whose devices are the console's storage
// units. Here the one device is a folder on this machine's disk, with a sub-folder per
// container. There is no device selector, so the device is ready as soon as it has been asked
// for. Saves and loads run one after another on a worker thread, in the order they were asked
// for; the synchronous calls wait for them first.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language
    {
        English
    }

    public static class EasyStorageSettings
    {
        static Language[] supportedLanguages;

        public static void SetSupportedLanguages(params Language[] languages)
        {
            supportedLanguages = languages;
        }
    }

    public enum SaveDeviceEventResponse
    {
        Force
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    /// <summary>
    /// What a save or load does with the opened file.
    /// </summary>
    public delegate void FileAction(Stream stream);

    public interface IAsyncSaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void Delete(string containerName, string fileName);
        void SaveAsync(string containerName, string fileName, FileAction saveAction);
        void LoadAsync(string containerName, string fileName, FileAction loadAction);
    }

    public class SharedSaveDevice : GameComponent, IAsyncSaveDevice
    {
        /// <summary>
        /// The folder that holds the containers; by default one in the user's local data.
        /// </summary>
        public static string RootPath { get; set; } = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "ValtaRa", "SaveDevice");

        // Raised by a device selector or a removed storage unit, neither of which exists here.
#pragma warning disable 67
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
#pragma warning restore 67

        private readonly object locker = new object();
        private Task pending = Task.CompletedTask;

        public bool IsReady { get; private set; }

        public SharedSaveDevice()
            : base(null)
        {
        }

        public void PromptForDevice()
        {
            Directory.CreateDirectory(RootPath);
            IsReady = true;
        }

        public bool FileExists(string containerName, string fileName)
        {
            waitForPending();
            return File.Exists(filePath(containerName, fileName));
        }

        public void Delete(string containerName, string fileName)
        {
            waitForPending();
            File.Delete(filePath(containerName, fileName));
        }

        public void SaveAsync(string containerName, string fileName, FileAction saveAction)
        {
            string path = filePath(containerName, fileName);
            enqueue(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    saveAction(stream);
                }
            });
        }

        public void LoadAsync(string containerName, string fileName, FileAction loadAction)
        {
            string path = filePath(containerName, fileName);
            enqueue(() =>
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    loadAction(stream);
                }
            });
        }

        /// <summary>
        /// Finishes the saves still queued, so what was saved before the game ends is on disk.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            waitForPending();
            base.Dispose(disposing);
        }

        private static string filePath(string containerName, string fileName)
        {
            return Path.Combine(RootPath, containerName, fileName);
        }

        private void enqueue(Action action)
        {
            lock (locker)
            {
                pending = pending.ContinueWith(previous => action(), TaskScheduler.Default);
            }
        }

        private void waitForPending()
        {
            Task last;
            lock (locker)
            {
                last = pending;
            }
            try
            {
                last.Wait();
            }
            catch (AggregateException)
            {
                // A failed save or load has already ended; the file is as it left it.
            }
        }
    }
}
