using System;

namespace ValtaRa
{
    /// <summary>
    /// Random numbers shared by the main thread and the update worker threads.
    /// </summary>
    public static class Rand
    {
        /// <summary>
        /// A whole number from min up to, but not including, max.
        /// </summary>
        public static int Next(int min, int max)
        {
            return Random.Shared.Next(min, max);
        }

        /// <summary>
        /// A number from 0 up to, but not including, 1.
        /// </summary>
        public static double NextDouble()
        {
            return Random.Shared.NextDouble();
        }
    }
}
