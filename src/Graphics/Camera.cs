using Microsoft.Xna.Framework;

namespace ValtaRa.Graphics
{
    /// <summary>
    /// A perspective camera at Position looking at LookAt, with Y up. Update builds the matrices
    /// from the current values.
    /// </summary>
    public class Camera
    {
        public Vector3 Position { get; set; }
        public Vector3 lookAt;

        public Vector3 LookAt
        {
            get { return lookAt; }
            set { lookAt = value; }
        }

        public Matrix ViewMatrix { get; private set; }
        public Matrix ProjectionMatrix { get; private set; }

        private readonly float aspectRatio;

        public Camera(float aspectRatio)
        {
            this.aspectRatio = aspectRatio;
        }

        public void Update()
        {
            ViewMatrix = Matrix.CreateLookAt(Position, lookAt, Vector3.Up);
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, aspectRatio, 1f, 1000f);
        }
    }
}
