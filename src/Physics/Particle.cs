using Microsoft.Xna.Framework;

namespace ValtaRa.Physics
{
	public class Particle
	{
		// Holds the linear position of the particle in world space.
		protected Vector3 position;

		// Holds the linear velocity of the particle in world space.
		protected Vector3 velocity;

		// Holds the accumulated acceleration for the next simulation step.
		// This value can be used to set acceleration due to gravity (its primary use),
		// or any other acceleration required.
		protected Vector3 acceleration;

		// Holds the accumulated force to be applied at the next simulation
		// step. This value is zeroed at each integration step.
		protected Vector3 forceAccum;

		// Holds the amount of damping applied to linear motion. Damping is required
		// to remove energy added through numerical instability in the integrator.
		protected double damping;

		// Holds the inverse of the mass of the particle. It is more useful to hold
		// the inverse mass because integration is simpler, and because in real-time
		// simulation it is more useful to have bodies with infinite mass (immovable)
		// than zero mass (completely unstable in numerical simulation).
		// This parameter is dropped to 0 to mean an immovable object.
		protected double inverseMass;

		public Vector3 Position
		{
			get { return position; }
			set { position = value; }
		}

		public void SetPosition(ref Vector3 position)
		{
			this.position = position;
		}

		public void SetPosition(float x, float y, float z)
		{
			position.X = x;
			position.Y = y;
			position.Z = z;
		}

		public void GetPosition(out Vector3 position)
		{
			position = this.position;
		}

		public Vector3 Acceleration
		{
			get { return acceleration; }
			set { acceleration = value; }
		}

		public Vector3 Velocity
		{
			get { return velocity; }
			set { velocity = value; }
		}

		public double Damping
		{
			get { return damping; }
			set { damping = value; }
		}

		public double Mass
		{
			get
			{
				if(inverseMass == 0)
				{
					// Zero inverse mass means an immovable body; it is shown as float.MaxValue
					// instead of dividing by zero.
					return float.MaxValue;
				}
				return 1 / inverseMass;
			}
			set
			{
				// Setting a mass of 0 gives infinite inverse mass.
				inverseMass = 1 / value;
			}
		}

		public double InverseMass
		{
			get { return inverseMass; }
			set { inverseMass = value; }
		}

		public bool HasFiniteMass
		{
			// False for zero inverse mass, which is the immovable case.
			get { return inverseMass > 0; }
		}

		public Particle()
		{
			Position = Vector3.Zero;
			Velocity = Vector3.Zero;
			Acceleration = Vector3.Zero;
			forceAccum = Vector3.Zero;
			// Damping 1 means no drag; each step the velocity is scaled by damping to the power of
			// dt, e.g. 0.5 over 1 s halves it.
			damping = 1.0;
			inverseMass = 1.0;
		}

		/// <summary>
		/// Integrates the particle forward in time by the given amount.
		/// </summary>
		public void Integrate(GameTime gameTime)
		{
			// We don't integrate things with infinite mass.
			if(inverseMass <= 0)
				return;

			if(gameTime.ElapsedGameTime.TotalSeconds > 0)
			{
				Vector3 resultingAcc;

				// Update linear position.
				position += velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Formulate linear acceleration from force.
				resultingAcc = acceleration;
				resultingAcc += forceAccum * (float)inverseMass;

				// Update linear velocity from the acceleration.
				velocity += resultingAcc * (float)gameTime.ElapsedGameTime.TotalSeconds;

				// Impose drag
				velocity *= (float)System.Math.Pow(damping, gameTime.ElapsedGameTime.TotalSeconds);

				// Forces last one step only; skipped when dt is zero, so they carry over to the
				// next step.
				ClearAccumulator();
			}
		}

		public void AddForce(Vector3 force)
		{
			Vector3.Add(ref forceAccum, ref force, out forceAccum);
		}

		/// <summary>
		/// Clears the forces applied to the particle. This will be called
		/// automatically after each integration step.
		/// </summary>
		public void ClearAccumulator()
		{
			forceAccum = Vector3.Zero;
		}
	}
}
