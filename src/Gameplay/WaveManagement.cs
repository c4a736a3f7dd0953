/*
 * Runs arena enemy waves from a per-frame Update. A current condition, either a number of seconds
 * or a remaining-enemy threshold, decides when beginNextWave picks a random wave from the easy,
 * medium or hard table. beginNextWave adds that wave's per-type counts to a shared backlog and
 * picks a spawn angle range. spawnEnemies then drains the backlog on the wave's spawn-rate timer
 * through EntityActivationMgr, while DecrementCurrentRemaining lowers the outstanding count that
 * threshold conditions watch. IncreaseDifficulty runs after each Update and narrows the easy and
 * medium bands over time, so harder tables come up more often.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValtaRa.Graphics;
using ValtaRa.Physics;

namespace ValtaRa.Gameplay
{
    #region Wave Classes

    /// <summary>
    /// Pairs a number with how it is read: seconds of conditionTimer for Time, or a threshold on
    /// currentRemaining for RemainingEnemies.
    /// </summary>
    class WaveCondition
    {
        public readonly int Value;
        public readonly WaveConditionType ConditionType;

        public WaveCondition(int value, WaveConditionType conditionType)
        {
            Value = value;
            ConditionType = conditionType;
        }
    }

    /// <summary>
    /// Read-only wave definition: enemy counts per type in slots 0 to 4, plus the seconds between
    /// spawn cycles.
    /// </summary>
    class Wave
    {
        public readonly int TotalEnemiesToSpawn;
        public readonly int[] EnemyQtys;
        public readonly float SpawnRate;

        public Wave(int enemy1, int enemy2, int enemy3, int enemy4, int enemy5, float spawnRate)
        {
            EnemyQtys = new int[5];
            EnemyQtys[0] = enemy1;
            EnemyQtys[1] = enemy2;
            EnemyQtys[2] = enemy3;
            EnemyQtys[3] = enemy4;
            EnemyQtys[4] = enemy5;

            // Cached total that is added to currentRemaining when the wave starts; for example,
            // Wave(8, 2, 0, 0, 0, 0.2f) gives 10.
            TotalEnemiesToSpawn = enemy1 + enemy2 + enemy3 + enemy4 + enemy5;
            SpawnRate = spawnRate;
        }

        /// <summary>
        /// Copies the counts into a new array, so the copy does not share EnemyQtys with its
        /// source.
        /// </summary>
        public Wave(Wave wave)
        {
            EnemyQtys = new int[5];
            EnemyQtys[0] = wave.EnemyQtys[0];
            EnemyQtys[1] = wave.EnemyQtys[1];
            EnemyQtys[2] = wave.EnemyQtys[2];
            EnemyQtys[3] = wave.EnemyQtys[3];
            EnemyQtys[4] = wave.EnemyQtys[4];

            TotalEnemiesToSpawn = wave.TotalEnemiesToSpawn;
            SpawnRate = wave.SpawnRate;
        }
    }

    #endregion

    /// <summary>
    /// Manages the waves at the arena, spawns when needed.
    /// </summary>
    public static class WaveManagement
    {
        #region Private Attributes 

        /// <summary>
        /// Backlog of enemies still to spawn, per type; beginNextWave adds to it rather than
        /// overwriting it, so leftovers from earlier waves still spawn.
        /// </summary>
        static int[] enemiesToSpawn = new int[5];               //{E1, E2, .. E5}
        static int totalEnemiesSpawned = 0;
        /// <summary>
        /// Outstanding enemies, queued or active; each new wave's total raises it and
        /// DecrementCurrentRemaining lowers it.
        /// </summary>
        static int currentRemaining = 0;

        static TimeSpan rateTimer = TimeSpan.Zero;              //Determines the delay between the spawn
        /// <summary>
        /// Slot 0 is the full circle; each other slot spans 90, and slot 3 wraps past zero as -45
        /// to 45.
        /// </summary>
        static Point[] positions = new Point[5]                 //{X Min, X Max} spawn angle ranges
        {
            new Point(0, 360),
            new Point(45, 135),
            new Point(225, 315),
            new Point(-45, 45),
            new Point(135, 225)
        };

        /* Wave Manipulations */
        static WaveCondition[] waveConditions = new WaveCondition[7] {
            new WaveCondition(0, WaveConditionType.RemainingEnemies),    //For a Transition Between Waves
            new WaveCondition(4, WaveConditionType.RemainingEnemies),                                                        
            new WaveCondition(8, WaveConditionType.RemainingEnemies),

            new WaveCondition(2, WaveConditionType.Time),
            new WaveCondition(4, WaveConditionType.Time),
            new WaveCondition(6, WaveConditionType.Time),            
            new WaveCondition(8, WaveConditionType.Time),  
        };

        /// <summary>
        /// Time since the current Time condition began; it resets only when that condition fires or
        /// on Reset.
        /// </summary>
        static TimeSpan conditionTimer = TimeSpan.Zero;
        /// <summary>
        /// Starts at the zero-remaining condition, so the first Update with nothing outstanding
        /// begins a wave.
        /// </summary>
        static WaveCondition currentCondition = waveConditions[0];

        /// <summary>
        /// Empty placeholder with SpawnRate 0, so spawnEnemies has a wave to read before the first
        /// beginNextWave.
        /// </summary>
        static Wave currentWave = new Wave(0,0,0,0,0,0f);

        /* Wave Lists */
        static Wave[] easyWaves = new Wave[14] 
        {             
            new Wave(8, 2, 0, 0, 0, 0.2f),

            new Wave(6, 2, 0, 0, 0, 0.5f),

            new Wave(12, 0, 0, 0, 0, 0.2f),

            new Wave(0, 10, 0, 0, 0, 0.5f),

            new Wave(0, 0, 12, 0, 0, 0.5f),

            new Wave(0, 0, 0, 4, 0, 0.2f),

            new Wave(0, 0, 0, 0, 8, 0.2f),

            new Wave(0, 0, 0, 2, 6, 0.5f),

            new Wave(2, 0, 4, 0, 4, 0.5f),

            new Wave(0, 4, 0, 0, 4, 0.5f),

            new Wave(8, 0, 0, 0, 2, 0.2f),

            new Wave(0, 0, 6, 0, 0, 0.2f),

            new Wave(6, 0, 4, 1, 0, 0.5f),

            new Wave(8, 0, 0, 2, 0, 0.2f),
        };

        /// <summary>
        /// Chosen when the roll is at least easyMax but below medMax; while both are 10, this table
        /// cannot come up.
        /// </summary>
        static Wave[] medWaves = new Wave[11]
        {            
            new Wave(32, 0, 0, 0, 0, 0.1f),

            new Wave(0, 12, 0, 0, 12, 0.4f),

            new Wave(12, 2, 12, 0, 2, 0.4f),

            new Wave(12, 0, 0, 4, 0, 0.25f),

            new Wave(0, 4, 6, 2, 4, 0.4f),

            new Wave(0, 0, 24, 0, 0, 0.4f),

            new Wave(0, 0, 12, 0, 12, 0.4f),

            new Wave(8, 8, 0, 0, 8, 0.4f),

            new Wave(6, 6, 4, 2, 4, 0.4f),

            new Wave(0, 20, 8, 0, 0, 0.4f),

            new Wave(0, 0, 0, 8, 0, 0.4f),
        };

        /// <summary>
        /// Chosen for any roll at or above medMax, which IncreaseDifficulty lowers to 3, so this
        /// table becomes more likely over time.
        /// </summary>
        static Wave[] hardWaves = new Wave[8] 
        {            
            new Wave(12, 12, 8, 2, 12, 0.2f),

            new Wave(24, 0, 0, 6, 8, 0.2f),

            new Wave(12, 12, 12, 0, 12, 0.2f),

            new Wave(0, 8, 24, 0, 8, 0.2f),

            new Wave(20, 6, 0, 4, 0, 0.2f),

            new Wave(0, 8, 8, 8, 8, 0.2f),

            new Wave(0, 16, 12, 0, 16, 0.2f),

            new Wave(8, 6, 0, 6, 20, 0.2f)
        };
        #endregion

        #region Properties
        /// <summary>
        /// Lower and upper bounds of the angle range that the latest beginNextWave took from
        /// positions.
        /// </summary>
        public static int SpawnPositionMin
        {
            get { return spawnPositionMin; }
        }
        public static int SpawnPositionMax
        {
            get { return spawnPositionMax; }
        }
        #endregion

        /// <summary>
        /// Decrements the number of current remaining enemies.
        /// Called if an enemy is disactivated (via collision with arena).
        /// </summary>
        public static void DecrementCurrentRemaining()
        {
            // There is no floor here; if it goes to zero or below, any RemainingEnemies condition
            // is met on the next Update.
            currentRemaining--;
        }

        /// <summary>
        /// Initializes the WaveManagement class (Called once).
        /// </summary>
        public static void Initialize()
        {
            // Also adds the first wave's total to currentRemaining, picks a spawn range and plays
            // the wave sound.
            beginNextWave();                            //populates enemiesToSpawn
        }

        private static int spawnPositionMin = 0;
        private static int spawnPositionMax = 360;

        /// <summary>
        /// Rolls below easyMax pick an easy wave; the value drops by one every easyDiffModRate,
        /// down to 1.
        /// </summary>
        private static int easyMax = 10;
        /// <summary>
        /// Rolls from easyMax up to medMax minus 1 pick a medium wave; the value drops by one every
        /// medDiffModRate.
        /// </summary>
        private static int medMax = 10;  //between 3 and 10

        private static TimeSpan easyDiffModRate = new TimeSpan(0, 0, 10);
        private static TimeSpan medDiffModRate = new TimeSpan(0, 0, 20);
        private static TimeSpan elapsedEasy = TimeSpan.Zero;
        private static TimeSpan elapsedMed = TimeSpan.Zero;

        /// <summary>
        /// Frame time that Update stores for IncreaseDifficulty, which takes no parameters.
        /// </summary>
        private static TimeSpan elapsedGameTime = TimeSpan.Zero;

        /// <summary>
        /// Each frame checks the current condition, may start a wave and draw a new condition, then
        /// runs the spawn timer and the difficulty ramp. The next trigger is drawn only after
        /// beginNextWave, so each wave's successor condition is unknown until it starts.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            /* Figuring Out where the next Wave is Coming From */
            if(currentCondition.ConditionType == WaveConditionType.Time)
            {
                conditionTimer += gameTime.ElapsedGameTime;

                // Seconds is the whole-second component of the TimeSpan, so with Value 4 a timer
                // at 3.9 s does not fire and one at 4.0 s does.
                if (conditionTimer.Seconds >= currentCondition.Value)
                {
                    beginNextWave();
                    conditionTimer = TimeSpan.Zero;
                    currentCondition = waveConditions[Rand.Next(0, waveConditions.Length - 1)];
                }
            }
            else if(currentCondition.ConditionType == WaveConditionType.RemainingEnemies)
            {
                // With Value 8 and 10 outstanding, this waits until two more enemies are removed.
                if (currentRemaining <= currentCondition.Value)
                {
                    beginNextWave();
                    currentCondition = waveConditions[Rand.Next(0, waveConditions.Length - 1)];
                }
            }
            
            // Spawning runs every frame whether or not a wave started, draining whatever backlog
            // remains.
            spawnEnemies(gameTime);

            // Must be stored before IncreaseDifficulty runs, because that method reads it instead
            // of taking a parameter.
            elapsedGameTime = gameTime.ElapsedGameTime;
            IncreaseDifficulty();
        }

        /// <summary>
        /// Spawns enemies in the arena according to the spawn rate.
        /// Spawns one of each on a cycle until all enemies have been spawned.
        /// </summary>
        /// <param name="gameTime"></param>
        private static void spawnEnemies(GameTime gameTime)
        {
            rateTimer += gameTime.ElapsedGameTime;

            // Runs one cycle per SpawnRate seconds, so 0.2f fires five times a second; the timer
            // resets to zero rather than carrying the overshoot forward.
            if (rateTimer.TotalSeconds >= currentWave.SpawnRate )
            {
                for (int i = 0; i < 5; ++i)
                {
                    if (enemiesToSpawn[i] > 0)
                    {
                        // Spawns at most one enemy of this type per active player per cycle; with
                        // 2 players and a backlog of {8, 2, 0, 0, 0}, one cycle activates 2 of
                        // type 0 and 2 of type 1.
                        for (int j = 0; j < DataMgr.NumActivePlayers && enemiesToSpawn[i] > 0; ++j)
                        {
                            //Only spawn enemies at the players
                            int index = EntityActivationMgr.GetEnemyIndex(i+4, ActivationType.Enemy);           //+4 for type 5 being in type 1

                            // A negative index means no free enemy slot; the backlog is not
                            // decremented, so that enemy is tried again on a later cycle.
                            if (index >= 0)
                            {
                                EntityActivationMgr.ReportActivation(index, i+4, ActivationType.Enemy);
                                --enemiesToSpawn[i];

                                if (j == DataMgr.NumActivePlayers - 1)
                                    break;
                            }
                        }
                    }
                }

                rateTimer = TimeSpan.Zero;
            }
        }
        
        /// <summary>
        /// Starts the next wave and calculates the new angle from which it will spawn enemies.
        /// </summary>
        private static void beginNextWave()
        {
            rateTimer = TimeSpan.Zero;      //Restart the clock so that they spawn right away

            // The roll is compared with easyMax and medMax: with easyMax 7 and medMax 9, a roll of
            // 1 to 6 picks easy, 7 or 8 picks medium, and anything higher picks hard.
            int randVal = Rand.Next(1, 10);            

            if (randVal < easyMax)
            {
                currentWave = easyWaves[Rand.Next(0, easyWaves.Length - 1)];
            }
            else if (randVal < medMax)
            {
                currentWave = medWaves[Rand.Next(0, medWaves.Length - 1)];
            }
            else
            {
                currentWave = hardWaves[Rand.Next(0, hardWaves.Length - 1)];
            }
            
            //Update the Next Wave's Parameters
            enemiesToSpawn[0] += currentWave.EnemyQtys[0];
            enemiesToSpawn[1] += currentWave.EnemyQtys[1];
            enemiesToSpawn[2] += currentWave.EnemyQtys[2];
            enemiesToSpawn[3] += currentWave.EnemyQtys[3];
            enemiesToSpawn[4] += currentWave.EnemyQtys[4];

            // Counts the whole wave as outstanding now, before any of it spawns, so
            // RemainingEnemies thresholds measure queued plus active enemies.
            currentRemaining += currentWave.TotalEnemiesToSpawn;
            
            int newSpawnPos = Rand.Next(0, positions.Length + 2);   //+2 for better chance on a straight line

            // Results above the last index reuse slot 0, the full 0 to 360 range.
            if (newSpawnPos > positions.Length-1)
            {
                spawnPositionMin = positions[0].X;
                spawnPositionMax = positions[0].Y;               
            }
            else
            {
                spawnPositionMin = positions[newSpawnPos].X;
                spawnPositionMax = positions[newSpawnPos].Y; 
            }

            SoundMgr.PlaySound("Arcade Power Up 03");
        }
        
        /// <summary>
        /// Resets the waves and game back to beginning states.
        /// </summary>
        public static void Reset()
        {
            easyMax = 10;
            medMax = 10;
            elapsedEasy = TimeSpan.Zero;
            elapsedMed = TimeSpan.Zero ;

            // Restart
            rateTimer = TimeSpan.Zero;
            currentWave = null;                   //allows for wave switching in initialize

            totalEnemiesSpawned = 0;
            currentRemaining = 0;

            // Clears the backlog, so the beginNextWave call below starts from an empty queue
            // instead of adding to leftovers.
            enemiesToSpawn[0] = enemiesToSpawn[1] = enemiesToSpawn[2] = enemiesToSpawn[3] = enemiesToSpawn[4] = 0;

            conditionTimer = TimeSpan.Zero;
            // Returns to the zero-remaining condition, matching the field's initial value.
            currentCondition = waveConditions[0];

            // Queues the first wave at once, which also replaces the null currentWave before
            // spawnEnemies next reads SpawnRate.
            beginNextWave();
        }

        /// <summary>
        /// Increases the difficulty of arena waves and rate of spawn.
        /// </summary>
        public static void IncreaseDifficulty()
        {
            // medMax steps from 10 down to 3, one step per 20 seconds of accumulated frame time,
            // so it reaches 3 after about 140 seconds.
            if(medMax > 3)      //once at three then they stay there
            {
                elapsedMed += elapsedGameTime;
                if (elapsedMed >= medDiffModRate)
                {
                    medMax--;
                    elapsedMed = TimeSpan.Zero;
                }
            }

            // easyMax steps from 10 down to 1 every 10 seconds, reaching 1 after about 90 seconds;
            // because it falls faster than medMax, it stays at or below medMax, so the medium band
            // never has negative width.
            if(easyMax > 1)     //once at one then they all stay the same
            {
                elapsedEasy += elapsedGameTime;
                if(elapsedEasy >=easyDiffModRate)
                {
                    easyMax--;
                    elapsedEasy = TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Decreases the difficulty of arena waves and rate of spawn.
        /// </summary>
        public static void DecreaseDifficulty()
        {
            throw new NotImplementedException("WaveManagement.DecreaseDifficulty() has not been implemented.");
        }
    }
}
