/*
 * Base class for entities that move and attack each frame. Subclasses supply Move and Attack, and
 * this class keeps HP and motion values and links the entity to a physics body through Index.
 * DamageHP leads into Deactivate, which marks the entity inert and reports it to
 * EntityActivationMgr.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using ValtaRa.Physics;

namespace ValtaRa.Gameplay
{
    public abstract partial class Entity
    {
        public DrawState State = DrawState.Inert;
        /// <summary>
        /// Slot number that picks this entity's body in DataMgr.Bodies and identifies it to
        /// EntityActivationMgr.
        /// </summary>
        public int Index;
        public int ModelIndex;
        public int ScalingIndex;
        public int HP;
        public int ImpactDmg;
        public float Speed;
        public float YRotation;           // a 'Rotation' value in radians, on the 'Y' axis

        /// <summary>
        /// The base constructor leaves both arrays null, and each subclass allocates them at its
        /// own size.
        /// </summary>
        protected Single[] extraFloats;
        public Single[] ExtraFloats { get { return extraFloats; } }
        protected Boolean[] extraBools;
        public Boolean[] ExtraBools { get { return extraBools; } }

        public Entity(int index, int modelIndex, int scalingIndex, int hp, int impactDmg, float speed, ActivationType type)
        {
            Index = index;
            ModelIndex = modelIndex;
            ScalingIndex = scalingIndex;
            Type = type;

            HP = hp;
            ImpactDmg = impactDmg;
            Speed = speed;
        }

        public abstract void Move(GameTime gameTime);
        public abstract void Attack(GameTime gameTime);

        /// <summary>
        /// Subtracts given value from entity's HP -- auto-deactivates at HP <= 0
        /// </summary>
        /// <param name="value"></param>
        /// <returns>boolean that states whether or not the entity has been deactivated</returns>
        public Boolean DamageHP(int value) 
        {
            // HP is not clamped at zero. With HP 5 and value 7, HP becomes -2, Deactivate runs and
            // true is returned.
            HP -= value;
            if (HP <= 0)
            {
                Deactivate();
                return true;
            }
            else
            {
                return false;
            }
        }

        public void ReplenishHP(int value)
        {
            HP += value;
        }


        public virtual void Activate()
        {
            State = DrawState.Active;
            DataMgr.Bodies[Index].Position.Y = 1f;
        }
        public virtual void Deactivate()
        {
            State = DrawState.Inert;
            
            // ModelIndex is cast to DeactivationType, so the model number decides which kind of
            // deactivation is reported.
            EntityActivationMgr.ReportDeactivation(Index, (DeactivationType)ModelIndex);
        }
    }
}
