using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace ValtaRa.Gameplay
{
    public class ProjectileEntity : Entity
    {
        #region ctor
        public ProjectileEntity(int index, int modelIndex, int scalingIndex, int hp, int impactDmg, float speed, ActivationType type)
            : base(index, modelIndex, scalingIndex, hp, impactDmg, speed, type)
        {
            if (extraBools == null)
            {
                // Flag 0 records that launch velocity was applied in Move.
                extraBools = new bool[1] { false };
            }
        }
        #endregion

        public override void Activate()
        {
            base.Activate();
            // Projectiles always die on their first hit regardless of the model's HP.
            HP = 1;

            // set velocity
            DataMgr.Bodies[Index].Velocity = Vector3.Transform(Vector3.Multiply(Vector3.UnitX, Speed), Matrix.CreateRotationY(YRotation));

            // move forward to prevent weird effect where entity doesn't spawn on screen in first frame
            DataMgr.Bodies[Index].Position += Vector3.Normalize(DataMgr.Bodies[Index].Velocity);
        }

        public override void Move(GameTime gameTime)
        {
            // only want to caculate this once, not every frame
            if (!extraBools[0])
            {
                // set velocity
                DataMgr.Bodies[Index].Velocity = Vector3.Transform(Vector3.Multiply(Vector3.UnitX, Speed), Matrix.CreateRotationY(YRotation));

                // move forward to prevent weird effect where entity doesn't spawn on screen in first frame
                DataMgr.Bodies[Index].Position += Vector3.Normalize(DataMgr.Bodies[Index].Velocity);

                // done with calculations
                extraBools[0] = true;
            }
        }

        public override void Attack(GameTime gameTime)
        {
        }

        public override void Deactivate()
        {
            State = DrawState.Inert;
            // Model indices below 4 are player projectiles.
            if (ModelIndex < 4)
            {
                EntityActivationMgr.ReportDeactivation(Index, DeactivationType.PlayerProjectile);
            }
            else
            {
                EntityActivationMgr.ReportDeactivation(Index, DeactivationType.EnemyProjectile);
            }

            // torpedo explosion!
            EntityActivationMgr.ReportActivation(Index, ModelIndex, ActivationType.ExplosionEmitter);
        }
    }
}
