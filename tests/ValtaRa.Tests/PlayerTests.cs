/*
 * Checks PlayerEntity's healing and death handling inside a TestArena, stepping a player through
 * Move and then Attack in fixed frames of 1/60 second.
 */
using Microsoft.Xna.Framework;
using ValtaRa.Gameplay;
using Xunit;

namespace ValtaRa.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Runs seconds * 60 frames of 1/60 second each; 3.01 gives 181 frames, since i runs while
        /// it is below 180.6.
        /// </summary>
        static void play(PlayerEntity player, double seconds)
        {
            GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1.0 / 60));
            for (int i = 0; i < seconds * 60; i++)
            {
                player.Move(frame);
                player.Attack(frame);
            }
        }

        [Fact]
        public void BelowFullHP_APlayerHealsOneHPASecond_UpToAHundred()
        {
            using (new TestArena())
            {
                PlayerEntity player = (PlayerEntity)DataMgr.Entities[0];
                player.Activate();

                player.HP = 50;
                // Just over three seconds starting from 50 HP adds exactly three HP.
                play(player, 3.01);
                Assert.Equal(53, player.HP);

                player.HP = 99;
                // Starting from 99, healing stops at 100 instead of going on to 102.
                play(player, 3.01);
                Assert.Equal(100, player.HP);
            }
        }

        [Fact]
        public void Death_ReportsAnExplosionAndStartsTheRespawnWait()
        {
            using (new TestArena())
            {
                PlayerEntity player = (PlayerEntity)DataMgr.Entities[2];
                player.Activate();

                // DamageHP returns true only for the hit that kills: 99 leaves the player at 1,
                // and the next 1 brings it to 0.
                Assert.False(player.DamageHP(99));
                Assert.True(player.DamageHP(1));

                Assert.Equal(DrawState.Inert, player.State);
                Assert.True(DataMgr.PlayersDead[2]);
                // Processing the activation reports starts player 2's emitter; the dead flag is
                // cleared afterwards so the shared array is left as it was.
                EntityActivationMgr.ProcessActivationReports();
                Assert.True(DataMgr.Emitters[2].Start);
                DataMgr.PlayersDead[2] = false;
            }
        }
    }
}
