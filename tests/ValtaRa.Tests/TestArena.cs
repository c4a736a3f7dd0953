using System;
using Microsoft.Xna.Framework;
using ValtaRa.Gameplay;
using ValtaRa.Physics;

namespace ValtaRa.Tests
{
    /// <summary>
    /// The game's entity slots laid out as GamePlayState lays them out (players 0-3, projectiles
    /// 4-903, then the enemy pools), without a window. Disposing puts back whatever DataMgr held
    /// before, so the one running game is left as it was.
    /// </summary>
    public sealed class TestArena : IDisposable
    {
        readonly Entity[] entities = DataMgr.Entities;
        readonly RigidBody[] bodies = DataMgr.Bodies;
        readonly LineExplosionEmitter[] emitters = DataMgr.Emitters;
        readonly int[] projectileKeys = DataMgr.ProjectileKeys;
        readonly int[][] enemyKeys = DataMgr.EnemyKeys;
        readonly int numActivePlayers = DataMgr.NumActivePlayers;
        readonly int[] scores = (int[])DataMgr.CurrentScores.Clone();

        public TestArena()
        {
            // The running game's sounds are kept: loading them again would give the menu music a
            // second instance that never plays.
            if (TestGame.Field<object>(typeof(SoundMgr), "content") == null)
            {
                SoundMgr.Initialize();
            }

            int count = 4 + 900 + GameplayDefinitions.MaxEnemies;
            DataMgr.Entities = new Entity[count];
            DataMgr.Bodies = new RigidBody[count];
            DataMgr.Emitters = new LineExplosionEmitter[count];
            for (int i = 0; i < count; i++)
            {
                DataMgr.Bodies[i] = new RigidBody();
                DataMgr.Emitters[i] = GameplayDefinitions.GetLineExplosionEmitterStats(3);
            }
            for (int p = 0; p < 4; p++)
            {
                DataMgr.Entities[p] = new PlayerEntity(p, p, 1, 100, 3, 18, ActivationType.Player);
            }
            DataMgr.ProjectileKeys = new int[900];
            for (int p = 4; p < 904; p++)
            {
                DataMgr.ProjectileKeys[p - 4] = p;
                DataMgr.Entities[p] = new ProjectileEntity(p, 10, 3, 1, GameplayDefinitions.GetPlayerProjectileDmg(), 50, ActivationType.Projectile);
            }
            int next = 904;
            DataMgr.EnemyKeys = new int[GameplayDefinitions.EnemyMaxCounts.Length][];
            for (int d = 0; d < DataMgr.EnemyKeys.Length; d++)
            {
                DataMgr.EnemyKeys[d] = new int[GameplayDefinitions.EnemyMaxCounts[d]];
                for (int k = 0; k < DataMgr.EnemyKeys[d].Length; k++, next++)
                {
                    DataMgr.EnemyKeys[d][k] = next;
                    DataMgr.Entities[next] = GameplayDefinitions.GetEnemyStats(next, d);
                }
            }
            DataMgr.NumActivePlayers = 0;
            Array.Clear(DataMgr.CurrentScores, 0, 4);
            EntityActivationMgr.Initialize();
        }

        /// <summary>
        /// Makes a slot active at a place, as an activation would.
        /// </summary>
        public static void Place(int index, Vector3 position)
        {
            DataMgr.Entities[index].State = DrawState.Active;
            DataMgr.Bodies[index].Position = position;
            DataMgr.Bodies[index].Velocity = Vector3.Zero;
        }

        public void Dispose()
        {
            DataMgr.Entities = entities;
            DataMgr.Bodies = bodies;
            DataMgr.Emitters = emitters;
            DataMgr.ProjectileKeys = projectileKeys;
            DataMgr.EnemyKeys = enemyKeys;
            DataMgr.NumActivePlayers = numActivePlayers;
            Array.Copy(scores, DataMgr.CurrentScores, 4);
            if (entities != null)
            {
                EntityActivationMgr.Initialize();
            }
        }
    }
}
