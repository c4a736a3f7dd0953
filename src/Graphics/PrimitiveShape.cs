using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Graphics
{
    /// <summary>
    /// Base of the simple shapes. A subclass fills the vertex buffer, the triangle (mesh) and line
    /// (wire) index buffers and their counts, then calls InitializeEffect; the shape is drawn with
    /// its own BasicEffect, placed by scale, then rotation about X, Y and Z, then position.
    /// </summary>
    public abstract class PrimitiveShape : IDisposable
    {
        public BasicEffect effect;

        protected VertexBuffer vertexBuffer;
        protected IndexBuffer meshIndexBuffer;
        protected IndexBuffer wireIndexBuffer;
        protected int vertexCount;
        protected int triangleCount;
        protected int lineCount;

        protected Vector3 meshColor = Vector3.One;
        protected Matrix world = Matrix.Identity;
        protected Vector3 position = Vector3.Zero;
        protected Vector3 rotation = Vector3.Zero;
        protected Vector3 scale = Vector3.One;

        public ShapeType ShapeType { get; protected set; }

        /// <summary>
        /// When set, Draw also outlines the shape's edges.
        /// </summary>
        public bool Wireframe { get; set; }

        public virtual Vector3 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Angles in radians about X, Y and Z.
        /// </summary>
        public Vector3 Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public Vector3 Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public float Alpha
        {
            get { return effect.Alpha; }
            set { effect.Alpha = value; }
        }

        public Vector3 DiffuseColor
        {
            get { return meshColor; }
            set
            {
                meshColor = value;
                effect.DiffuseColor = value;
            }
        }

        protected void InitializeEffect(GraphicsDevice device)
        {
            effect = new BasicEffect(device);
            effect.EnableDefaultLighting();
            effect.PreferPerPixelLighting = true;
            effect.DiffuseColor = meshColor;
        }

        /// <summary>
        /// Rebuilds the world matrix from the current scale, rotation and position.
        /// </summary>
        public virtual void Update()
        {
            world = Matrix.CreateScale(scale)
                * Matrix.CreateRotationX(rotation.X)
                * Matrix.CreateRotationY(rotation.Y)
                * Matrix.CreateRotationZ(rotation.Z)
                * Matrix.CreateTranslation(position);
        }

        public virtual void UpdateWorld(Vector3 position, Vector3 rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
            Update();
        }

        public virtual void Draw(ref Matrix view, ref Matrix projection)
        {
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = meshColor;

            GraphicsDevice device = effect.GraphicsDevice;
            device.SetVertexBuffer(vertexBuffer);

            if (meshIndexBuffer != null && triangleCount > 0)
            {
                device.Indices = meshIndexBuffer;
                effect.CurrentTechnique.Passes[0].Apply();
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, triangleCount);
            }

            if (Wireframe && wireIndexBuffer != null && lineCount > 0)
            {
                device.Indices = wireIndexBuffer;
                effect.CurrentTechnique.Passes[0].Apply();
                device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, lineCount);
            }
        }

        public void Dispose()
        {
            if (vertexBuffer != null) vertexBuffer.Dispose();
            if (meshIndexBuffer != null) meshIndexBuffer.Dispose();
            if (wireIndexBuffer != null) wireIndexBuffer.Dispose();
            if (effect != null) effect.Dispose();
        }
    }
}
