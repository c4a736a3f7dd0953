using System.Threading;
using Microsoft.Xna.Framework;

namespace ValtaRa.Threading
{
    /// <summary>
    /// One part of a frame's update that runs on a thread of its own: BeginUpdateAsync starts
    /// DoWork there and returns at once, EndUpdateAsync waits until DoWork has finished. Each
    /// Begin must be followed by one End before the next Begin.
    /// </summary>
    public abstract class UpdateAsyncTask
    {
        /// <summary>
        /// The game time of the frame being worked on; set before DoWork starts.
        /// </summary>
        protected GameTime gameTimeAsync;

        private Thread thread;
        private int processorAffinity;
        private readonly AutoResetEvent beginHandle = new AutoResetEvent(false);
        private readonly AutoResetEvent endHandle = new AutoResetEvent(false);
        private volatile bool disposed;

        /// <summary>
        /// Starts the task's thread, which then waits for the first BeginUpdateAsync.
        /// </summary>
        public virtual void Initialize(int processorAffinity)
        {
            this.processorAffinity = processorAffinity;
            thread = new Thread(run);
            thread.IsBackground = true;
            thread.Name = GetType().Name;
            thread.Start();
        }

        /// <summary>
        /// The frame's work. A frame that has begun is always worked through, so isCancelled is
        /// false; Dispose ends the thread between frames instead.
        /// </summary>
        protected abstract void DoWork(bool isCancelled);

        public void BeginUpdateAsync(GameTime gameTime)
        {
            gameTimeAsync = gameTime;
            beginHandle.Set();
        }

        public void EndUpdateAsync()
        {
            endHandle.WaitOne();
        }

        /// <summary>
        /// Ends the task's thread once the work it is doing has finished, then closes its wait handles.
        /// </summary>
        public virtual void Dispose()
        {
            disposed = true;
            beginHandle.Set();
            thread.Join();
            beginHandle.Close();
            endHandle.Close();
        }

        private void run()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { processorAffinity });

            while (true)
            {
                beginHandle.WaitOne();
                if (disposed)
                {
                    return;
                }
                DoWork(false);
                endHandle.Set();
            }
        }
    }
}
