using System;
using Microsoft.Xna.Framework;

namespace ValtaRa.Physics
{
    /// <summary>
    /// Represents a rigidbody that can be manipulated based on position, velocity, acceleration, and
    /// linear forces.
    /// </summary>
    public class RigidBody
    {
        #region Data Fields and Properties

        protected Vector3 forceAccum;
        protected Vector3 lastFrameAcceleration;
        protected float inverseMass;

        public Vector3 Position;
        public Vector3 Velocity;
        public Vector3 Acceleration { get; set; }
        public float Motion { get; set; }
        public float LinearDamping { get; set; }
        public bool IsAwake { get; set; }
        public bool CanSleep { get; set; }

        public float Mass
        {
            get
            {
                // Mass is stored as its inverse. Setting Mass to 0 gives an infinite inverse mass,
                // and getting it back then returns 0.
                return 1 / inverseMass;
            }
            set
            {
                inverseMass = 1 / value;
            }
        }
        #endregion

        #region Constructors

        public RigidBody()
        {
            Mass = 1f;
            LinearDamping = 1.0f;
        }

        public RigidBody(float mass, float linearDamping)
        {
            Mass = mass;
            LinearDamping = linearDamping;
        }

        #endregion

        #region Behavioral Methods

        /// <summary>
        /// Updates rigid body's position and velocity based on recent acceleration and force changes that
        /// occurred since last frame.
        /// </summary>
        /// <param name="duration">Time of implementation for integration of force</param>
        public void Integrate(float duration)
        {
            // Record the acceleration of the rigid body for the frame.
            lastFrameAcceleration = Acceleration;
            // Accumulated forces add a = F/m on top of the constant Acceleration for this step
            // only.
            lastFrameAcceleration += Vector3.Multiply(forceAccum, inverseMass);

            // Adjust velocity based on acceleration
            Velocity += Vector3.Multiply(lastFrameAcceleration, duration);

            // Account for any damp used
            Velocity = Vector3.Multiply(Velocity, (float)Math.Pow(LinearDamping, duration));

            // Adjust position based on velocity
            Vector3 temp = Vector3.Multiply(Velocity, duration);
            Position += temp;

            // Clear the forceAccumulator
            ClearAccumulators();
            // A NaN position is replaced with a fixed point at (43, 1, 0) so the body cannot get
            // stuck with invalid coordinates.
            if (Single.IsNaN(Position.X) || Single.IsNaN(Position.Y) || Single.IsNaN(Position.Z))
                Position = new Vector3(43, 1 , 0);
        }

        /// <summary>
        /// Clears all vectors necessary for integration at the next frame.
        /// </summary>
        public void ClearAccumulators()
        {
            forceAccum = Vector3.Zero;
        }

        /// <summary>
        /// Adds a force vector to the rigid body's current state to be used at its next integration.
        /// </summary>
        /// <param name="force">represents direct force to be added</param>
        public void AddForce(Vector3 force)
        {
            forceAccum += force;
        }

        #endregion
    }
}
