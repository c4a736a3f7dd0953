using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa.Gameplay
{
    public class PlayerEntity : Entity
    {
        public InputDevice Device;

        public void SetKeyboard()
        {
            // Slot 0 chooses between keyboard and gamepad movement; Attack reads the gamepad state
            // that Input maps the mouse buttons onto.
            extraBools[0] = true;
        }
        public void SetGamepad()
        {
            extraBools[0] = false;
        }

        public PlayerEntity(int index, int modelIndex, int scalingIndex, int HP, int impactDmg, float speed, ActivationType type)
            : base(index, modelIndex, scalingIndex, HP, impactDmg, speed, type)
        {
            extraBools = new Boolean[1];
            // Slots 0 to 2 are all timers in seconds, and GamepadAttack counts slots 0 and 2 down
            // every frame.
            extraFloats = new Single[3];
            extraFloats[0] = 0f;        // Stores the attack timer
            extraFloats[1] = 0f;        // Stores the overclock timer
            extraFloats[2] = 0f;        // Stores the AutoHeal timer
        }

        /// <summary>
        /// Resets player's health to default.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            // Activate restores full HP and clears the fire delay, but the overclock and heal
            // timers carry over from the previous life.
            HP = 100;
            extraFloats[0] = 0f;
        }

        /// <summary>
        /// Per frame behavior for player. Moves according to keyboard or gamepad input.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Move(GameTime gameTime)
        {
            if (extraBools[0])
                KeyboardMovement(gameTime);
            else
                GamepadMovement(gameTime);
        }

        /// <summary>
        /// Defines movement of a player based on gamepad input. Applies autoheal if damaged, and keeps the player
        /// inside the circular arena boundary.
        /// </summary>
        /// <param name="gameTime"></param>
        private void GamepadMovement(GameTime gameTime)
        {
            Vector2 aimStick = Input.GetCurrGPS(Index).ThumbSticks.Right;
            // The small threshold keeps the last heading when the stick rests near centre, since
            // Atan2 of near-zero input gives a jittery angle.
            if (Input.GetCurrGPS(Index).ThumbSticks.Right.LengthSquared() > 0.001f)
                YRotation = (float)Math.Atan2(aimStick.Y, aimStick.X);
            
            // Movement reads the pad at ModelIndex while aiming reads it at Index, so both must
            // map to the same pad for one player.
            Vector2 moveStick = Input.GetCurrGPS(ModelIndex).ThumbSticks.Left;

            // Stick up gives -Y, so it maps to -Z, which is forward in the world.
            Vector3 deltaMove = new Vector3(moveStick.X, 0, -moveStick.Y);
            deltaMove = Vector3.Multiply(deltaMove, Speed) * (float)gameTime.ElapsedGameTime.TotalSeconds;
            deltaMove += DataMgr.Bodies[Index].Position;

            Vector2 temp = new Vector2(deltaMove.X, deltaMove.Z);
            // The arena has radius 42. A move to (50, 0) on XZ is pulled back to (42, 0) along the
            // same direction.
            if (Math.Abs(temp.Length()) > 42)
            {
                Vector2 tempNorm = Vector2.Normalize(temp) * 42;
                Vector2 offset = temp - tempNorm;

                temp.X -= offset.X;
                temp.Y -= offset.Y;

                // The clamped branch sets Y to 0, and the next line restores it to 1.
                DataMgr.Bodies[Index].Position = new Vector3(temp.X, 0, temp.Y);
            }
            else
                DataMgr.Bodies[Index].Position = deltaMove;

            DataMgr.Bodies[Index].Position.Y = 1f;

            if (HP < 100)
            {
                if (HP < 10)
                    SoundMgr.PlaySound("HP Low Warning");
                // The heal timer is decremented in GamepadAttack, so healing depends on Attack
                // also running every frame. That gives about 1 HP per second while HP is below
                // 100.
                if (extraFloats[2] <= 0)
                {
                    ++HP;
                    extraFloats[2] = 1f;
                }
            }
        }

        /// <summary>
        /// Defines movement of a player based on keyboard input. Applies autoheal if damaged, and keeps the player
        /// inside the circular arena boundary.
        /// </summary>
        /// <param name="gameTime"></param>
        private void KeyboardMovement(GameTime gameTime)      // Aim based on mouse movement, move based on keyboard
        {
            int x = Mouse.GetState().X;
            int y = Mouse.GetState().Y;

            Vector2 screenCenter = new Vector2(Definitions.ScreenWidth / 2, Definitions.ScreenHeight / 2);
            Vector2 mousePos = new Vector2(x, y);
            float distance = 90;
            // The cursor is held within 90 pixels of screen centre so the aim angle stays
            // controllable and the mouse cannot drift off-screen.
            if (Vector2.Distance(mousePos, screenCenter) > distance)
            {
                Vector2 cap = Vector2.Normalize(mousePos - screenCenter) * distance;
                Vector2 offset = (mousePos - screenCenter) - cap;

                x -= (int)offset.X;
                y -= (int)offset.Y;
            }
            Mouse.SetPosition(x, y);
            // Screen Y grows downward, so the angle is negated to match the gamepad convention.
            YRotation = -(float)Math.Atan2(y - screenCenter.Y, x - screenCenter.X);

            Vector3 deltaMove = Vector3.Zero;
            {
                if (Keyboard.GetState().IsKeyDown(Keys.W))
                    deltaMove.Z = -Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Keyboard.GetState().IsKeyDown(Keys.S))
                    deltaMove.Z = Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Keyboard.GetState().IsKeyDown(Keys.A))
                    deltaMove.X = -Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Keyboard.GetState().IsKeyDown(Keys.D))
                    deltaMove.X = Speed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                deltaMove = deltaMove + DataMgr.Bodies[Index].Position;
            }

            Vector2 temp = new Vector2(deltaMove.X, deltaMove.Z);
            if (Math.Abs(temp.Length()) > 42)
            {
                Vector2 tempNorm = Vector2.Normalize(temp) * 42;
                Vector2 offset = temp - tempNorm;

                temp.X -= offset.X;
                temp.Y -= offset.Y;

                DataMgr.Bodies[Index].Position = new Vector3(temp.X, 0, temp.Y);
            }
            else
                DataMgr.Bodies[Index].Position = deltaMove;

            DataMgr.Bodies[Index].Position.Y = 1f;

            if (HP < 100)
            {
                if (HP < 10)
                    SoundMgr.PlaySound("HP Low Warning");
                if (extraFloats[2] <= 0)
                {
                    ++HP;
                    extraFloats[2] = 1f;
                }
            }
        }

        /// <summary>
        /// Per frame behavior for player attacks. Applies delay timer logic, as well as tracking 
        /// overclock timer and overclock toggling logic.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Attack(GameTime gameTime)
        {
            GamepadAttack(gameTime);
        }

        /// <summary>
        /// Defines player attack behavior for gamepad input. Applies delay timer logic, as well as tracking 
        /// overclock timer and overclock toggling logic.
        /// </summary>
        /// <param name="gameTime"></param>
        private void GamepadAttack(GameTime gameTime)
        {
            // Delay and heal timers keep falling below zero when idle; they are only reset when
            // they fire.
            extraFloats[0] -= (float)gameTime.ElapsedGameTime.TotalSeconds;  // Delay timer
            extraFloats[2] -= (float)gameTime.ElapsedGameTime.TotalSeconds;  // AutoHeal timer
            // The overclock recharges every frame except while the spread shot is being held with
            // the stick deflected, up to a cap of 10 seconds.
            if (!(Input.GetCurrGPS(Index).IsButtonDown(Buttons.LeftShoulder) && Input.GetCurrGPS(Index).ThumbSticks.Right.LengthSquared() > 0.0f))
            {
                extraFloats[1] += (float)gameTime.ElapsedGameTime.TotalSeconds;  // Overclock replenish
                if (extraFloats[1] > 10f)
                    extraFloats[1] = 10f;
            }
            if (extraFloats[0] <= 0)
            {
                if (Input.GetCurrGPS(Index).ThumbSticks.Right.LengthSquared() > 0.000f)
                {
                    // This sets the minimum time between shots to 0.09 s, about 11 shots per
                    // second.
                    extraFloats[0] = 0.09f;
                    if (extraFloats[1] > 0)
                    {
                        if (Input.GetCurrGPS(Index).IsButtonDown(Buttons.LeftShoulder)) // By any means necessary ... FIRE!
                        {
                            EntityActivationMgr.ReportActivation(Index, ModelIndex, ActivationType.SpreadFireProjectile);
                            SoundMgr.PlaySound("Space Gun Spread");
                            extraFloats[1] -= GameplayDefinitions.GetPlayerSpreadFireDelay();
                            if (extraFloats[1] > 0f && extraFloats[1] <= 2f) // Warn when the overclock is nearly drained
                                SoundMgr.PlaySound("Space Gun Overheat"); 
                            // Draining past zero adds an extra one-second penalty. For example, at
                            // -0.2 it becomes -1.2, so about 1.2 s of recharge is needed before
                            // spread fire works again.
                            if (extraFloats[1] <= 0) // When drain is complete, user forced to wait for overclock replenish
                                extraFloats[1]--;
                            // The return skips the normal shot, so each fire interval produces
                            // either a spread shot or a single shot, never both.
                            return;
                        }
                    }
                    EntityActivationMgr.ReportActivation(Index, ModelIndex, ActivationType.Projectile);
                    SoundMgr.PlaySound("Space Gun");
                    
                }
            }
        }

        /// <summary>
        /// Player specfic deactivation -- nullifies normal entity behavior, and reports player death
        /// to the entity activation manager.
        /// </summary>
        public override void Deactivate()
        {
            // This does not call the base Deactivate, so EntityActivationMgr gets no deactivation
            // report. Death is signalled through PlayersDead and an explosion instead.
            State = DrawState.Inert;
            EntityActivationMgr.ReportActivation(Index, ModelIndex, ActivationType.ExplosionEmitter);
            DataMgr.PlayersDead[Index] = true;
        }
    }
}
