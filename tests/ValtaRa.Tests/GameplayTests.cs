/*
 * Drives the running game through the shared TestGame.Instance by pressing keys, moving the mouse
 * and stepping frames, then checks the static state the game exposes (GameManager, DataMgr, Input,
 * Scores, SoundMgr) and private fields read by reflection. Every test begins with newGame, which
 * returns to the main menu and chooses New Game, or join, which also presses Enter so player one
 * takes part. Because one game instance and its statics are shared, the tests rely on running one
 * at a time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValtaRa.Gameplay;
using Xunit;

namespace ValtaRa.Tests
{
    /// <summary>
    /// A game played from the main menu with the keyboard and mouse, in the running game.
    /// </summary>
    public class GameplayTests
    {
        readonly TestGame game = TestGame.Instance;

        bool paused
        {
            get { return game.Play.Paused; }
        }

        /// <summary>
        /// Reads the playback state of a SoundEffectInstance held in a private static field of
        /// SoundMgr, named by the caller, such as gameplayMusic.
        /// </summary>
        static SoundState music(string name)
        {
            return TestGame.Field<SoundEffectInstance>(typeof(SoundMgr), name).State;
        }

        void newGame()
        {
            game.ToMainMenu();
            game.Choose("New Game");
            // Three frames let the play screen start before the test looks at it.
            game.Frames(3);
        }

        void join()
        {
            newGame();
            // Enter joins player one, whom newGame alone leaves inert.
            game.Press(Keys.Enter);
        }

        /// <summary>
        /// Puts an enemy of the kind at a place, as if it had walked there (not on top of a
        /// player, whose direction it could not tell).
        /// </summary>
        static int enemyAt(int kind, Vector3 position)
        {
            // Only an inert entity of the kind is taken, so an enemy already in play is never
            // moved; First throws if the kind has none free.
            int key = DataMgr.EnemyKeys[kind].First(k => DataMgr.Entities[k].State == DrawState.Inert);
            DataMgr.Entities[key].Activate();
            DataMgr.Bodies[key].Position = position;
            // Zero velocity keeps it where it was put until the game's own movement takes over.
            DataMgr.Bodies[key].Velocity = Vector3.Zero;
            return key;
        }

        [Fact]
        public void NewGame_SignsInTheLocalProfile_AndOpensPlayWithItsName()
        {
            newGame();

            Assert.True(GameManager.GameInProgress);
            Assert.False(GameManager.ShowMainMenu);
            // Single throws unless exactly one profile is signed in, showing New Game signed the
            // local profile in once.
            Assert.Equal(Environment.UserName, Gamer.SignedInGamers.Single().Gamertag);
            Assert.True(Input.SignedInPlayers[0]);
            Assert.Equal(Environment.UserName, DataMgr.PlayerNames[0].ToString());
            Assert.True(XboxFileIO.ScoresLoaded);
            Assert.Equal(SoundState.Playing, music("gameplayMusic"));
            Assert.Equal(InputDevice.KeyboardMouse, Input.GetDevice(0));
            // Before joining, player one's entity is still inert.
            Assert.Equal(DrawState.Inert, DataMgr.Entities[0].State);
            Assert.False(paused);
        }

        [Fact]
        public void ProjectileSlots_CarryTheDamageOfTheSideWhosePoolTheyAreIn()
        {
            newGame();
            // 803 is the last slot of the player projectile pool and 804 the first of the enemy
            // pool, so each boundary slot must carry its own side's damage.
            Assert.Equal(GameplayDefinitions.GetPlayerProjectileDmg(), DataMgr.Entities[803].ImpactDmg);
            Assert.Equal(GameplayDefinitions.GetEnemyProjectileDmg(), DataMgr.Entities[804].ImpactDmg);
        }

        [Fact]
        public void Join_PutsPlayerOneAtItsStart_AndWavesComeFromTheWall()
        {
            join();

            Assert.Equal(DrawState.Active, DataMgr.Entities[0].State);
            Assert.Equal(100, DataMgr.Entities[0].HP);
            Assert.Equal(1, DataMgr.NumActivePlayers);
            Assert.Equal(new Vector3(-2, 1, 2), DataMgr.Bodies[0].Position);

            // Up to 120 frames are stepped one at a time until an enemy of any kind is active;
            // FirstOrDefault's -1 means none yet.
            int spawned = -1;
            for (int frame = 0; frame < 120 && spawned < 0; frame++)
            {
                game.Frames(1);
                spawned = DataMgr.EnemyKeys.SelectMany(keys => keys).FirstOrDefault(k => DataMgr.Entities[k].State == DrawState.Active, -1);
            }
            Assert.True(spawned >= 0);
            Vector3 start = DataMgr.Bodies[spawned].Position;
            // The enemy must appear on the wall, 40 to 44 units from the centre in the X-Z plane.
            Assert.InRange(new Vector2(start.X, start.Z).Length(), 40f, 44f);
            game.Frames(10);
            // Ten more frames must have moved it away from where it spawned.
            Assert.NotEqual(start, DataMgr.Bodies[spawned].Position);
        }

        [Fact]
        public void Play_MovesAimsFiresAndScores_AndContactHurts()
        {
            join();
            DataMgr.Entities[0].HP = 1000000;                       // the waves are not part of this test

            game.Hold(Keys.D, true);
            game.Seconds(0.5);
            // From a start at X = -2, an X of 5 to 8 after half a second means 7 to 10 units
            // travelled.
            Assert.InRange(DataMgr.Bodies[0].Position.X, 5f, 8f);
            game.Seconds(5);
            game.Hold(Keys.D, false);
            Vector3 atWall = DataMgr.Bodies[0].Position;
            // Five more seconds push the player into the wall, which holds it at a radius of 41 to
            // just over 42.
            Assert.InRange(new Vector2(atWall.X, atWall.Z).Length(), 41f, 42.01f);

            // Back to the middle, then aim up the screen (away from the camera, -Z) and fire.
            DataMgr.Bodies[0].Position = new Vector3(0, 1, 0);
            // The eyeball sits 10 units up the screen; the cursor starts high at (640, 100).
            int eyeball = enemyAt(1, new Vector3(0, 1, -10));
            Mouse.SetPosition(640, 100);
            game.Frames(2);
            // The mouse aims with no button held, and the cursor is kept within 90 pixels of the centre.
            Assert.Equal(MathHelper.PiOver2, DataMgr.Entities[0].YRotation, 3);
            // A cursor 260 pixels above a centre of (640, 360) is pulled back to 90 pixels, giving
            // (640, 270).
            Assert.Equal(new Point(640, 270), Mouse.GetState().Position);
            // The left button alone fires; up to 30 frames of 1000/30 are stepped until the
            // eyeball is gone.
            game.MouseButtons(true, false);
            for (int frame = 0; frame < 30 && DataMgr.Entities[eyeball].State == DrawState.Active; frame++)
            {
                game.Frames(1, true, 1000.0 / 30);
            }
            Assert.Equal(DrawState.Inert, DataMgr.Entities[eyeball].State);
            // Ten times the eyeball's 2 HP, and no more unless a wave's enemy crossed the shots.
            Assert.True(DataMgr.CurrentScores[0] >= 20 && DataMgr.CurrentScores[0] % 10 == 0);
            game.Screen("play-firing");
            game.MouseButtons(false, false);

            // ExtraFloats[1] is treated as energy: both buttons held for 30 frames must cut it by
            // more than 1, and a second with none held must restore more than 0.9.
            float energy = DataMgr.Entities[0].ExtraFloats[1];
            game.MouseButtons(true, true);
            game.Frames(30);
            game.MouseButtons(false, false);
            float drained = DataMgr.Entities[0].ExtraFloats[1];
            Assert.True(drained < energy - 1);
            game.Seconds(1);
            Assert.True(DataMgr.Entities[0].ExtraFloats[1] > drained + 0.9f);

            // HP is set back to 100 so any loss comes from the firefly half a unit away; one frame
            // of contact removes it and hurts the player.
            DataMgr.Entities[0].HP = 100;
            int firefly = enemyAt(0, DataMgr.Bodies[0].Position + new Vector3(0.5f, 0, 0));
            game.Frames(1);
            Assert.Equal(DrawState.Inert, DataMgr.Entities[firefly].State);
            Assert.True(DataMgr.Entities[0].HP < 100);
        }

        [Fact]
        public void LastPlayerDying_EndsTheGame_ScoresGoIntoTheTable_AndTheMenuReturns()
        {
            join();
            DataMgr.CurrentScores[0] = 123456;
            DataMgr.Entities[0].HP = 1;
            // With 1 HP, the firefly's contact kills the only player, which ends the game.
            enemyAt(0, DataMgr.Bodies[0].Position + new Vector3(0.5f, 0, 0));
            game.Frames(2, true);

            Assert.True(DataMgr.PlayersDead[0]);
            Assert.True(TestGame.Field<bool>(game.Play, "gameOver"));
            Assert.Contains(Scores.GetScores(), s => s.Name == Environment.UserName && s.Score == 123456);
            game.Screen("game-over");

            // The menu must still be hidden at 3.9 seconds but shown by 4.1, so the game-over
            // screen lasts about four seconds.
            game.Seconds(3.9);
            Assert.False(GameManager.ShowMainMenu);
            game.Seconds(0.2);
            Assert.True(GameManager.ShowMainMenu);
            // Returning to the menu clears the death flag and the score for the next game.
            Assert.False(GameManager.GameInProgress);
            Assert.False(DataMgr.PlayersDead[0]);
            Assert.Equal(0, DataMgr.CurrentScores[0]);

            // A pad's Back on the game-over screen goes straight to the menu, which offers to exit
            // the program again though it was last seen during the game.
            join();
            // Continue leaves play paused, so Space resumes it before the player is killed.
            game.Press(Keys.Escape);
            game.Choose("Continue");
            game.Press(Keys.Space);
            DataMgr.Entities[0].HP = 1;
            enemyAt(0, DataMgr.Bodies[0].Position + new Vector3(0.5f, 0, 0));
            game.Frames(2);
            // Back is OR-ed into pad 0's current buttons by reflection and Play.Update is called
            // directly, so the press is handled without stepping a frame.
            TestGame.Field<Buttons[]>(typeof(Input), "currButtons")[0] |= Buttons.Back;
            game.Play.Update(new GameTime());
            Assert.True(GameManager.ShowMainMenu);
            Assert.False(GameManager.GameInProgress);
            game.Frames(1);
            // After one frame the seventh menu item must read Exit Program, not Exit Game.
            Assert.Equal("Exit Program", game.MenuItems[6].Label);
        }

        [Fact]
        public void PauseAndMenu_ContinueStaysPaused_NewGameAndExitGameAskFirst()
        {
            join();
            game.Press(Keys.Space);
            Assert.True(paused);
            game.Press(Keys.Space);
            Assert.False(paused);

            // Escape opens the menu and pauses; Continue closes it but play stays paused until
            // Space.
            game.Press(Keys.Escape);
            Assert.True(GameManager.ShowMainMenu);
            Assert.True(paused);
            game.Choose("Continue");
            Assert.False(GameManager.ShowMainMenu);
            Assert.True(paused);
            game.Press(Keys.Space);
            Assert.False(paused);

            game.Press(Keys.Escape);
            game.Choose("New Game");
            // During a game, New Game only sets newGameRequested and moves focus to Ok; Cancel
            // keeps the current game and player one active.
            Assert.True(TestGame.Field<bool>(game.Menu, "newGameRequested"));
            Assert.Equal("Ok", game.Focused.Label);
            game.Choose("Cancel");
            Assert.True(GameManager.GameInProgress);
            Assert.Equal(DrawState.Active, DataMgr.Entities[0].State);

            game.Choose("New Game");
            game.Choose("Ok");
            // Confirming starts a fresh game: after two frames player one is inert again and must
            // press Enter to rejoin.
            game.Frames(2);
            Assert.False(GameManager.ShowMainMenu);
            Assert.True(GameManager.GameInProgress);
            Assert.Equal(DrawState.Inert, DataMgr.Entities[0].State);
            Assert.Equal(SoundState.Playing, music("gameplayMusic"));
            game.Press(Keys.Enter);
            Assert.Equal(DrawState.Active, DataMgr.Entities[0].State);

            game.Press(Keys.Escape);
            // During a game the seventh item is Exit Game; confirming it ends the game, turns the
            // label back to Exit Program and hides the sixth item.
            Assert.Equal("Exit Game", game.MenuItems[6].Label);
            game.Choose("Exit Game");
            Assert.True(TestGame.Field<bool>(game.Menu, "exitRequested"));
            game.Choose("Ok");
            Assert.False(GameManager.GameInProgress);
            Assert.True(GameManager.ShowMainMenu);
            Assert.Equal("Exit Program", game.MenuItems[6].Label);
            Assert.False(game.MenuItems[5].Show);
        }

        [Fact]
        public void Trial_EndsAfterOneMinuteOfUnpausedPlay()
        {
            // Guide.IsTrialMode stays true unless a test sets it, so this game runs as a trial.
            Assert.True(Guide.IsTrialMode);
            join();
            DataMgr.Entities[0].HP = 1000000;

            game.Press(Keys.Space);
            // Frames while paused must not count toward the limit: 300 of them leave the game
            // running.
            game.Frames(300, false, 100);
            Assert.True(GameManager.GameInProgress);
            game.Press(Keys.Space);

            // Given the one minute in the test's name, 590 frames of 100 ms (59 seconds) fall
            // short and 12 more (60.2 seconds) pass it.
            game.Frames(590, false, 100);
            Assert.False(GameManager.ShowMainMenu);
            game.Frames(12, false, 100);
            Assert.True(GameManager.ShowMainMenu);
            Assert.False(GameManager.GameInProgress);
        }

        [Fact]
        public void SigningOut_GivesThePlayerFiveSecondsThenBanksTheScore()
        {
            join();
            DataMgr.CurrentScores[0] = 234567;

            // A profile that signs out without having joined leaves player one playing.
            SignedInGamer.OnSignedOut(new SignedInGamer("Two", PlayerIndex.Two));
            game.Seconds(5.1);
            Assert.Equal(1, DataMgr.NumActivePlayers);
            Assert.False(TestGame.Field<bool>(game.Play, "gameOver"));

            // Signing out the profile player one joined with pauses play and clears its sign-in at
            // once; the five-second grace then runs out.
            SignedInGamer.OnSignedOut(Gamer.SignedInGamers[0]);
            Assert.True(paused);
            Assert.False(Input.SignedInPlayers[0]);
            game.Seconds(5.1);

            // Once the grace ends, the slot shows Sign In, the score is banked in the table and
            // the entity is inert.
            Assert.Equal("Sign In", DataMgr.PlayerNames[0].ToString());
            Assert.Contains(Scores.GetScores(), s => s.Score == 234567);
            Assert.Equal(DrawState.Inert, DataMgr.Entities[0].State);

            game.ToMainMenu();
            // OnSignedOut removed the profile from SignedInGamers, so the list is empty and
            // ShowSignIn signs the local profile in again instead of returning early.
            Guide.ShowSignIn(4, false);
            Assert.True(Input.SignedInPlayers[0]);
        }
    }
}
