/*
 * Declares Entity state shared with subclasses: the public activation type, plus a protected
 * graphics device, a spin flag and a time-since-fired counter.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Gameplay
{
    public abstract partial class Entity
    {
        #region fields
        /*
         * Fields
         */

        // common objects
        public ActivationType Type;
        protected GraphicsDevice graphicsDevice;

        // properties
        protected bool forceQuaternionSpin;

        // shooting
        protected float timeSinceFired;

        #endregion
    }
}
