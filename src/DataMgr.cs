/*
 * Holds game-wide data in static fields that the menu and game states read and write directly. The
 * per-player arrays have four slots, indexed by player number 0 to 3. Fields with no initializer
 * stay null until some other code assigns them.
 */
using System.Text;
using Microsoft.Xna.Framework;
using ValtaRa.Gameplay;
using ValtaRa.Physics;

namespace ValtaRa
{
    public static class DataMgr
    {
        #region Variables/Properties

        public static RigidBody[] Bodies;

        public static Entity[] Entities;

        public static LineExplosionEmitter[] Emitters;

        public static int[] ProjectileKeys = null;

        public static int[][] EnemyKeys = null;

        public static int[] CurrentScores = new int[4];

        public static bool ProjectilesFired = false;

        public static int NumActivePlayers = 0;

        /// <summary>
        /// Each vector holds red, green and blue components from 0 to 1 for the matching player
        /// slot.
        /// </summary>
        public static Vector3[] PlayerColors = new Vector3[4]
        {
            new Vector3(0,0,1), // Blue
            new Vector3(0,1,0), // Green
            new Vector3(1,0,0), // Red
            new Vector3(1,0,1)  // Purple
        };

        public static bool[] ActivePlayers = new bool[4];

        public static bool[] PlayersDead = new bool[4];

        // [0] Blue, [1] Green, [2] Red, [3] Purple
        public static StringBuilder[] PlayerNames = new StringBuilder[4] {
            new StringBuilder(32),
            new StringBuilder(32),
            new StringBuilder(32),
            new StringBuilder(32)
        };

        #endregion // Variables/Properties
    }
}
