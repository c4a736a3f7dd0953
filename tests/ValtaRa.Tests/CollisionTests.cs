using Microsoft.Xna.Framework;
using ValtaRa.Gameplay;
using ValtaRa.Threading;
using Xunit;

namespace ValtaRa.Tests
{
    /// <summary>
    /// The game's collision pass, BetterCollisionUpdateAsync, run for one frame through its
    /// update thread and four report workers.
    /// </summary>
    public class CollisionTests
    {
        /// <summary>
        /// Runs one frame of an update task on its own thread, then ends the task.
        /// </summary>
        internal static void RunOneFrame(UpdateAsyncTask task)
        {
            task.Initialize(1);
            task.BeginUpdateAsync(new GameTime());
            task.EndUpdateAsync();
            task.Dispose();
        }

        [Fact]
        public void EachContact_IsResolvedByItsRule()
        {
            using (new TestArena())
            {
                DataMgr.NumActivePlayers = 2;

                // Player 0 runs into a firefly: the firefly is gone and the player loses its impact damage.
                TestArena.Place(0, new Vector3(0, 1, 0));
                int firefly = DataMgr.EnemyKeys[0][0];
                TestArena.Place(firefly, new Vector3(0.5f, 1, 0));

                // An enemy shot hits player 1.
                TestArena.Place(1, new Vector3(20, 1, 0));
                int enemyShot = 850;
                DataMgr.Entities[enemyShot].ModelIndex = 5;
                DataMgr.Entities[enemyShot].ImpactDmg = 4;
                TestArena.Place(enemyShot, new Vector3(20, 1, 0.5f));

                // Player 2's shot kills an eyeball (2 HP, damage 2): ten times its max HP is scored.
                int eyeball = DataMgr.EnemyKeys[1][0];
                TestArena.Place(eyeball, new Vector3(-20, 1, 0));
                int playerShot = 10;
                DataMgr.Entities[playerShot].ModelIndex = 2;
                DataMgr.Entities[playerShot].ImpactDmg = 2;
                TestArena.Place(playerShot, new Vector3(-20, 1, 0.5f));

                // A shot past the wall is spent.
                int wide = 11;
                DataMgr.Entities[wide].ModelIndex = 3;
                TestArena.Place(wide, new Vector3(30, 1, 40));

                RunOneFrame(new BetterCollisionUpdateAsync());

                Assert.Equal(DrawState.Inert, DataMgr.Entities[firefly].State);
                Assert.Equal(100 - 6, DataMgr.Entities[0].HP);
                Assert.Equal(DrawState.Inert, DataMgr.Entities[enemyShot].State);
                Assert.Equal(100 - 4, DataMgr.Entities[1].HP);
                Assert.Equal(DrawState.Inert, DataMgr.Entities[eyeball].State);
                Assert.Equal(DrawState.Inert, DataMgr.Entities[playerShot].State);
                Assert.Equal(20, DataMgr.CurrentScores[2]);
                Assert.Equal(DrawState.Inert, DataMgr.Entities[wide].State);
                Assert.Equal(2, DataMgr.NumActivePlayers);
            }
        }

        [Fact]
        public void AHitThatTakesTheLastHP_KillsThePlayer_AndAShotOnlyHurtsOnce()
        {
            using (new TestArena())
            {
                DataMgr.NumActivePlayers = 1;
                TestArena.Place(0, new Vector3(0, 1, 0));
                DataMgr.Entities[0].HP = 4;

                // Two enemies overlap the one shot: only the first it reaches takes the damage.
                int shot = 20;
                DataMgr.Entities[shot].ModelIndex = 0;
                DataMgr.Entities[shot].ImpactDmg = 2;
                TestArena.Place(shot, new Vector3(10, 1, 0));
                TestArena.Place(DataMgr.EnemyKeys[2][0], new Vector3(10, 1, 0.2f));
                TestArena.Place(DataMgr.EnemyKeys[2][1], new Vector3(10, 1, -0.2f));

                int rammer = DataMgr.EnemyKeys[3][0];                   // big bouncer, impact 15
                TestArena.Place(rammer, new Vector3(1, 1, 0));

                RunOneFrame(new BetterCollisionUpdateAsync());

                Assert.Equal(DrawState.Inert, DataMgr.Entities[0].State);
                Assert.True(DataMgr.PlayersDead[0]);
                Assert.Equal(0, DataMgr.NumActivePlayers);
                int hurt = 0;
                foreach (int key in new[] { DataMgr.EnemyKeys[2][0], DataMgr.EnemyKeys[2][1] })
                {
                    hurt += DataMgr.Entities[key].HP < GameplayDefinitions.GetEnemyMaxHP(6) ? 1 : 0;
                }
                Assert.Equal(1, hurt);
                DataMgr.PlayersDead[0] = false;
            }
        }
    }
}
