/*
 * Checks how EntityActivationMgr turns activation reports into live entities. A report is only
 * queued by ReportActivation and takes effect when ProcessActivationReports runs, so each test
 * calls the two in that order. Each test runs inside a TestArena and works on the shared static
 * DataMgr arrays, relying on their index ranges: player projectiles are expected in slots 4 to
 * 803, enemy projectiles in 804 to 903, and enemies of each kind are reached through
 * DataMgr.EnemyKeys. Sound placement is read back from OpenAL itself, and wave and pool state is
 * set or read through private fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using ValtaRa.Gameplay;
using Xunit;

namespace ValtaRa.Tests
{
    public class EntityActivationTests
    {
        [Fact]
        public void PlayerShot_TakesAPlayerSlotAndFliesWhereThePlayerAims()
        {
            using (new TestArena())
            {
                TestArena.Place(0, new Vector3(3, 1, 4));
                DataMgr.Entities[0].YRotation = MathHelper.PiOver2;     // aiming at -Z

                // The shooter is both source and target, and the shot is created only when the
                // queue is processed.
                EntityActivationMgr.ReportActivation(0, 0, ActivationType.Projectile);
                EntityActivationMgr.ProcessActivationReports();

                Assert.Equal(0, EntityActivationMgr.ActivationCount);
                // FindIndex starting at 4 with a count of 900 scans indices 4 through 903, so it
                // finds the first live shot in either projectile pool.
                int shot = Array.FindIndex(DataMgr.Entities, 4, 900, e => e.State == DrawState.Active);
                Assert.InRange(shot, 4, 803);
                Assert.Equal(0, DataMgr.Entities[shot].ModelIndex);
                // A YRotation of PiOver2 points along (0, 0, -1), so at a speed of 50 the velocity
                // is (0, 0, -50); three decimals absorb the float error in the X part.
                Assert.Equal(0f, DataMgr.Bodies[shot].Velocity.X, 3);
                Assert.Equal(-50f, DataMgr.Bodies[shot].Velocity.Z, 3);
            }
        }

        [Fact]
        public void EnemyShots_ComeFromTheEnemyPool_AndMissilesAimAtTheirTarget()
        {
            using (new TestArena())
            {
                int roller = DataMgr.EnemyKeys[4][0];                   // model 8
                TestArena.Place(roller, new Vector3(10, 1, 0));
                // Player 2 stands 10 units along +Z from the roller, so a missile aimed at it must
                // head along +Z.
                TestArena.Place(2, new Vector3(10, 1, 10));

                // With an enemy as the source, the shot must come from the enemy pool and carry
                // the enemy's model index.
                EntityActivationMgr.ReportActivation(roller, 2, ActivationType.Projectile);
                EntityActivationMgr.ProcessActivationReports();

                int shot = Array.FindIndex(DataMgr.Entities, 4, 900, e => e.State == DrawState.Active);
                Assert.InRange(shot, 804, 903);
                Assert.Equal(8, DataMgr.Entities[shot].ModelIndex);
                // Only the direction is compared, so the check holds whatever the missile's speed;
                // a Z of 1 means it points straight at player 2.
                Vector3 direction = Vector3.Normalize(DataMgr.Bodies[shot].Velocity);
                Assert.Equal(1f, direction.Z, 3);
            }
        }

        [Fact]
        public void SpreadShot_FiresFiveProjectilesFiveDegreesApart()
        {
            using (new TestArena())
            {
                TestArena.Place(1, Vector3.Zero);

                // Source and target are the same player, so the fan is centred on that player's
                // own facing.
                EntityActivationMgr.ReportActivation(1, 1, ActivationType.SpreadFireProjectile);
                EntityActivationMgr.ProcessActivationReports();

                // Every active ProjectileEntity is gathered, so this relies on the arena holding
                // no other live projectile.
                float[] angles = Array.ConvertAll(Array.FindAll(DataMgr.Entities, e => e is ProjectileEntity && e.State == DrawState.Active),
                    e => MathHelper.ToDegrees(e.YRotation));
                // Sorting makes the order of pool slots irrelevant, and rounding to three decimals
                // turns five shots at 5-degree steps into exactly -10, -5, 0, 5, 10.
                Array.Sort(angles);
                Assert.Equal(new[] { -10f, -5f, 0f, 5f, 10f }, Array.ConvertAll(angles, a => (float)Math.Round(a, 3)));
            }
        }

        /// <summary>
        /// Matches the native alGetSource3f signature, so the OpenAL export can be called through a
        /// marshalled delegate.
        /// </summary>
        delegate void GetSource3f(int source, int param, out float x, out float y, out float z);

        [Fact]
        public void AnEnemySpawnsOnTheWall_AndItsSoundIsPlacedThereFromTheListener()
        {
            using (new TestArena())
            {
                int eyeball = DataMgr.EnemyKeys[1][0];
                // The listener is moved first, so the spawn sound is placed relative to (10, 1,
                // 0).
                SoundMgr.UpdateListenerPosition(new Vector3(10, 1, 0));

                EntityActivationMgr.ReportActivation(eyeball, eyeball, ActivationType.Enemy);
                EntityActivationMgr.ProcessActivationReports();

                Vector3 spawn = DataMgr.Bodies[eyeball].Position;
                // The spawn's distance from the centre in the X-Z plane must fall on the wall,
                // between 40 and 44.
                Assert.InRange(new Vector2(spawn.X, spawn.Z).Length(), 40f, 44f);
                // The last entry in SoundMgr's private playing3D list is the cue started by this
                // spawn.
                SoundEffectInstance cue = TestGame.Field<List<SoundEffectInstance>>(typeof(SoundMgr), "playing3D").Last();
                IntPtr openAL = TestGame.Field<IntPtr>(typeof(Game).Assembly.GetType("MonoGame.OpenAL.AL"), "NativeLibrary");
                Marshal.GetDelegateForFunctionPointer<GetSource3f>(NativeLibrary.GetExport(openAL, "alGetSource3f"))(
                    TestGame.Field<int>(cue, "SourceId"), 0x1004, out float x, out float y, out float z);     // AL_POSITION
                // Equality with spawn minus listener shows the source was given a position
                // relative to the listener, not in world space.
                Assert.Equal(spawn - new Vector3(10, 1, 0), new Vector3(x, y, z));
            }
        }

        [Fact]
        public void SpentProjectiles_GoBackToTheirPool_AndAnEmptyPoolThrows()
        {
            using (new TestArena())
            {
                // Taking 800 indices drains the player projectile pool, so the next request must
                // throw.
                for (int i = 0; i < 800; i++)
                {
                    EntityActivationMgr.GetPlayerProjectileIndex();
                }
                Assert.Throws<Exception>(() => EntityActivationMgr.GetPlayerProjectileIndex());

                // Deactivating a spent shot puts index 57 back, and since the pool is otherwise
                // empty the next request must return exactly 57.
                DataMgr.Entities[57].ModelIndex = 3;
                DataMgr.Entities[57].Deactivate();
                Assert.Equal(57, EntityActivationMgr.GetPlayerProjectileIndex());

                // The spent projectile also leaves an explosion where it was.
                DataMgr.Bodies[57].Position = new Vector3(5, 1, 5);
                // The spent shot's explosion is handled here, after the position was set, so its
                // emitter starts at (5, 1, 5).
                EntityActivationMgr.ProcessActivationReports();
                Assert.True(DataMgr.Emitters[57].Start);
                Assert.Equal(new Vector3(5, 1, 5), DataMgr.Emitters[57].Position);
            }
        }

        [Fact]
        public void ABigBounderBreaksIntoMinions_ThatFlyOutEachTime_AndGoBackToTheirPool()
        {
            using (new TestArena())
            {
                TestArena.Place(0, Vector3.Zero);
                int bounder = DataMgr.EnemyKeys[3][0];                  // model 7
                TestArena.Place(bounder, new Vector3(10, 1, 0));
                DataMgr.Entities[bounder].Deactivate();
                // Deactivating the bounder only queues its break-up; processing the reports is
                // what brings the minions in.
                EntityActivationMgr.ProcessActivationReports();

                int[] minions = DataMgr.EnemyKeys[5].Where(k => DataMgr.Entities[k].State == DrawState.Active).ToArray();
                Assert.InRange(minions.Length, 3, 4);
                int minion = minions[0];
                // Frames are 1/60 s; the minion is moved and integrated for up to 600 frames, ten
                // seconds, until ExtraBools[0] clears, which the test takes as landing.
                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));
                for (int i = 0; i < 600 && DataMgr.Entities[minion].ExtraBools[0]; i++)
                {
                    DataMgr.Entities[minion].Move(frame);
                    DataMgr.Bodies[minion].Integrate(1 / 60f);
                }
                Assert.False(DataMgr.Entities[minion].ExtraBools[0]);

                foreach (int m in minions)
                {
                    DataMgr.Entities[m].Deactivate();
                }
                // With every minion returned the kind-5 pool is full at 200, and kind 0's pool is
                // still 60.
                Assert.Equal(200, EntityActivationMgr.InactiveEnemyIndices[5].Count);
                Assert.Equal(60, EntityActivationMgr.InactiveEnemyIndices[0].Count);

                // When the landed minion is ejected again, it flies out again.
                while (EntityActivationMgr.GetEnemyIndex(4, ActivationType.EjectedObjects) != minion)
                {
                }
                // Indices are drawn until the landed minion comes up, so this report reuses that
                // exact entity.
                EntityActivationMgr.ReportActivation(minion, 4, ActivationType.EjectedObjects);
                EntityActivationMgr.ProcessActivationReports();
                DataMgr.Entities[minion].Move(frame);
                // An upward speed of at least 6 after one move shows the fly-out was started again
                // for the reused minion.
                Assert.True(DataMgr.Bodies[minion].Velocity.Y >= 6);
            }
        }

        [Fact]
        public void AWaveSpawnsEachPendingEnemyOnce_HoweverManyPlayersThereAre()
        {
            using (new TestArena())
            {
                DataMgr.NumActivePlayers = 2;
                WaveManagement.Reset();
                // The private enemiesToSpawn array is cleared so only one enemy of kind 3 is
                // pending.
                int[] pending = TestGame.Field<int[]>(typeof(WaveManagement), "enemiesToSpawn");
                Array.Clear(pending);
                pending[3] = 1;
                // The eight-second condition holds the next wave back.
                typeof(WaveManagement).GetField("currentCondition", BindingFlags.NonPublic | BindingFlags.Static)
                    .SetValue(null, TestGame.Field<Array>(typeof(WaveManagement), "waveConditions").GetValue(6));

                // One update must queue that enemy exactly once even with two players; with one
                // report per player the count would be 2.
                WaveManagement.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1)));
                Assert.Equal(1, EntityActivationMgr.ActivationCount);
                Assert.Equal(0, pending[3]);
                // Reset again so the altered wave state does not carry into later tests that share
                // the static WaveManagement.
                WaveManagement.Reset();
            }
        }

        [Fact]
        public void Reports_BeyondTheFirstCapacity_AreAllKept()
        {
            using (new TestArena())
            {
                // The array's length is its first capacity; capacity + 1 reports must grow the
                // queue rather than drop the last one.
                int capacity = EntityActivationMgr.Activations.Length;
                for (int i = 0; i <= capacity; i++)
                {
                    // i % 4 cycles through entities 0 to 3, so emitter 3 is among those started.
                    EntityActivationMgr.ReportActivation(i % 4, i % 4, ActivationType.ExplosionEmitter);
                }
                Assert.Equal(capacity + 1, EntityActivationMgr.ActivationCount);

                EntityActivationMgr.ProcessActivationReports();
                Assert.Equal(0, EntityActivationMgr.ActivationCount);
                Assert.True(DataMgr.Emitters[3].Start);
            }
        }
    }
}
