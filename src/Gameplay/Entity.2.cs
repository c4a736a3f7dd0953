using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Gameplay
{
    /// <summary>
    /// Base for pooled entities; Index is the slot shared with DataMgr bodies, and ModelIndex
    /// chooses HP and pool.
    /// </summary>
    public abstract class Entity
    {
        #region fields
        /*
         * Fields
         */

        // common objects
        public ActivationType Type;
        protected GraphicsDevice graphicsDevice;

        // properties
        public int HP;
        public int ImpactDmg;
        public float Speed;
        public DrawState State;
        public int Index;
        public int ModelIndex;
        public int ScalingIndex;
        public float YRotation;
        protected bool forceQuaternionSpin;
        protected bool[] extraBools;

        // shooting
        protected float timeSinceFired;

        #endregion

        #region ctor
        protected Entity(int index, int modelIndex, int scalingIndex, int hp, int impactDmg, float speed, ActivationType type)
        {
            this.Index = index;
            this.ModelIndex = modelIndex;
            this.ScalingIndex = scalingIndex;
            Type = type;
            HP = hp;
            this.ImpactDmg = impactDmg;
            Speed = speed;
            State = DrawState.Inert;
            timeSinceFired = 0;
            forceQuaternionSpin = false;
            extraBools = null;
        }
        #endregion

        #region logic methods
        /// <summary>
        /// reset entity and make it visible on screen
        /// any setting to be overrided by child classes
        /// </summary>
        public virtual void Activate()
        {
            // ModelIndex must be set before Activate, since HP is read from it.
            this.HP = GameplayDefinitions.EntityHP[ModelIndex];
            this.State = DrawState.Alive;
            forceQuaternionSpin = false;
        }

        /// <summary>
        /// move towards a target (player or enemy)
        /// </summary>
        public abstract void Move(GameTime gameTime);

        /// <summary>
        /// change between aiming and attacking
        /// </summary>
        public abstract void Attack(GameTime gameTime);

        /// <summary>
        /// set state = inert and report as inactive
        /// </summary>
        public virtual void Deactivate()
        {
            State = DrawState.Inert;
            switch (ModelIndex)
            {
                case 0:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Player1);
                    break;
                case 1:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Player2);
                    break;
                case 2:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Player3);
                    break;
                case 3:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Player4);
                    break;
                case 4:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Enemy1);
                    break;
                case 5:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Enemy2);
                    break;
                case 6:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Enemy3);
                    break;
                case 7:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Enemy4);
                    break;
                case 8:
                    EntityActivationMgr.ReportDeactivation(Index, DeactivationType.Enemy5);
                    break;
                // Model 9 deactivates by dropping a model 10 object at its own slot instead of
                // returning to a pool.
                case 9:
                    EntityActivationMgr.ReportActivation(Index, 10, ActivationType.EjectedObjects);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
