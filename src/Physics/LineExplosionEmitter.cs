/*
 * Simulates a flat ring of particles that fly outward from one point and fade together through a
 * shared Alpha. The constructor spreads the headings evenly around the vertical axis and gives
 * each particle a randomized speed. Position then moves every particle to the blast origin. Each
 * unpaused Update lowers Alpha, moves the particles and writes per-instance world, color and alpha
 * into InstanceTransforms. When Alpha reaches zero it resets and raises End. Either Draw overload
 * renders the result: one draws each particle as a wireframe quad, the other passes
 * InstanceTransforms to hardware instancing.
 */
namespace ValtaRa.Physics
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using ValtaRa.Graphics;
    using System;

    public class LineExplosionEmitter
    {
        /// <summary>
        /// While true, Update does nothing, freezing Alpha and particle positions.
        /// </summary>
        public bool Pause;
        public bool Start;
        public bool End;
        public float EmissionRate;
        public float AlphaDecay;
        /// <summary>
        /// One entry per particle, filled by Update and consumed by the instanced Draw; before the
        /// first Update it holds the constructor values.
        /// </summary>
        public VertexInstanceWorldColorIndex[] InstanceTransforms;
        public int ColorIndex;
        private Particle[] particles;
        private Vector3[] rotations;
        public float Alpha = 1f;
        private Vector3 scale = new Vector3(0.7f);
        private float blastSpeed = 1f;
        private float blastRange = 1f;
        private Vector3 position;

        public LineExplosionEmitter(float shockwaveSpeed, float blastRange, int numParticles)
        {
            this.blastSpeed = shockwaveSpeed;
            this.blastRange = blastRange;
            this.particles = new Particle[numParticles];
            this.rotations = new Vector3[numParticles];
            this.InstanceTransforms = new VertexInstanceWorldColorIndex[numParticles];
            for (int i = 0; i < this.particles.Length; i++)
            {
                this.particles[i] = new Particle();
                // The Y angle steps through (i + 1) / n of the way from -Pi to Pi; with 4
                // particles that gives -Pi/2, 0, Pi/2 and Pi, so no two headings coincide.
                this.rotations[i] = new Vector3(MathHelper.PiOver2, MathHelper.Lerp(-MathHelper.Pi, MathHelper.Pi, (float) (i + 1) / this.particles.Length), 0f);
                // The speed is a random integer from Rand.Next around the truncated blast speed,
                // for example 12 to 28 for a speed of 20.7. It is turned into a heading by
                // rotating +X around Y.
                this.particles[i].Velocity = Vector3.Transform(Vector3.UnitX * Rand.Next((int) this.blastSpeed - 8, (int) this.blastSpeed + 8), Matrix.CreateRotationY(this.rotations[i].Y));
                this.InstanceTransforms[i] = new VertexInstanceWorldColorIndex(0, 1, this.Alpha);
            }
            this.ResetEmitter();
        }

        /// <summary>
        /// Reuses one quad for every particle by resetting its alpha, position and rotation before
        /// each draw, reading particle positions directly rather than InstanceTransforms.
        /// </summary>
        public void Draw(GameTime gameTime, ref Quad quad, ref Matrix view, ref Matrix projection)
        {
            for (int i = 0; i < this.particles.Length; i++)
            {
                quad.Alpha = this.Alpha;
                quad.Position = this.particles[i].Position;
                quad.Rotation = this.rotations[i];
                quad.Update();
                quad.Wireframe = true;
                quad.Draw(ref view, ref projection);
            }
        }

        public void Draw(ref Matrix view, ref Matrix projection, Model model, Matrix[] modelBones)
        {
            HardwareInstancing.DrawModelHardwareInstancing(InstancingTechnique.NoShading, model, modelBones, this.InstanceTransforms, ref view, ref projection);
        }

        public void ResetEmitter()
        {
            this.Start = false;
            this.End = false;
            this.Pause = false;
            this.Alpha = 1f;
            // The decay is applied once per Update call regardless of elapsed time; a speed of 20
            // and a range of 400 give 0.05 per call, so the fade takes about 20 updates.
            this.AlphaDecay = this.blastSpeed / this.blastRange;
        }

        public void Update(GameTime gameTime)
        {
            if (!this.Pause)
            {
                if (this.Alpha <= 0f)
                {
                    this.Start = false;
                    // ResetEmitter clears End and restores Alpha to 1, so End must be set after it
                    // for callers to see the finished state.
                    this.ResetEmitter();
                    this.End = true;
                }
                else
                {
                    this.Alpha -= this.AlphaDecay;
                    for (int i = 0; i < this.particles.Length; i++)
                    {
                        this.particles[i].Integrate(gameTime);
                        this.InstanceTransforms[i].ColorIndex = this.ColorIndex;
                        this.InstanceTransforms[i].Alpha = this.Alpha;
                        // Scales first, then turns the particle to its own heading (the X rotation
                        // is used only by the quad path), then moves it to the particle's current
                        // position.
                        this.InstanceTransforms[i].World = (Matrix.CreateScale(this.Scale) * Matrix.CreateRotationY(this.rotations[i].Y)) * Matrix.CreateTranslation(this.particles[i].Position);
                    }
                }
            }
        }

        public virtual Vector3 Position
        {
            get
            {
                return this.position;
            }
            set
            {
                // Sets every particle to the same point, which is how the blast origin is placed;
                // velocities are left unchanged.
                this.position = value;
                for (int i = 0; i < this.particles.Length; i++)
                {
                    this.particles[i].Position = this.position;
                }
            }
        }

        public virtual Vector3 Rotation { get; set; }

        public virtual Vector3 Scale
        {
            get
            {
                return this.scale;
            }
            set
            {
                this.scale = value;
            }
        }

        public TimeSpan TimeLimit { get; set; }
    }
}
