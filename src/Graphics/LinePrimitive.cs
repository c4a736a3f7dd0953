using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Graphics
{
    /// <summary>
    /// A two-vertex line drawn as one LineList segment through the wireframe index buffer; it has
    /// no triangles.
    /// </summary>
    public class LinePrimitive : PrimitiveShape
    {
        #region Fields
        public Vector3 Start { get; set; }
        public Vector3 End { get; set; }
        /// <summary>
        /// Position is Start; setting it moves Start but leaves End.
        /// </summary>
        public override Vector3 Position
        {
            set { Start = value; }
            get { return Start; }
        }
        #endregion

        #region Constructor
        public LinePrimitive(GraphicsDevice device, Vector3 start, Vector3 end)
        {
            // Equal points are rejected because normalizing the zero difference would give NaN
            // normals.
            if (start == end)
            {
                Exception exception = new Exception("Line has a length of zero: Vector2 start must not equal Vector2 end");
                throw exception;
            }

            // Positions
            Start = start;
            End = end;

            // Vertex Data
            VertexPositionNormal[] vertices = new VertexPositionNormal[2]; // vertices + vertices normals
            // The vertices run from Start, at the origin, to End; the world matrix moves them to
            // Start. Each normal points along the line toward the other end; lighting is turned
            // off below, so they don't shade the line.
            vertices[0] = new VertexPositionNormal(Vector3.Zero, Vector3.Normalize(end - start));
            vertices[1] = new VertexPositionNormal(end - start, Vector3.Normalize(start - end));
            this.vertexCount = 2;

            // Allocate the vertex buffer
            vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormal), 2, BufferUsage.None);
            vertexBuffer.SetData<VertexPositionNormal>(vertices);

            // Since there are no triangles
            this.triangleCount = 0;
            this.meshIndexBuffer = null;

            // Wire Frame Index Data
            short[] cubeLines = new short[2];
            cubeLines[0] = 0;
            cubeLines[1] = 1;
            this.lineCount = 1;

            // Allocate the Index Buffer
            wireIndexBuffer = new IndexBuffer(device, typeof(short), 2, BufferUsage.None);
            wireIndexBuffer.SetData<short>(cubeLines);

            // Initialize the effect parameters
            this.InitializeEffect(device);
            this.effect.LightingEnabled = false;
            this.effect.SpecularPower = 100;
            this.effect.EmissiveColor = Vector3.One;
            Update();
        }
        #endregion

        public override void Update()
        {
            // Only rotation.Y and Start feed the world matrix; the line turns about Start and keeps
            // the length and direction given to the constructor.
            world = Matrix.CreateRotationY(rotation.Y) * Matrix.CreateTranslation(Start);
        }

        #region Draw
        /// <summary>
        /// Draws the Line Primitive.
        /// </summary>
        /// <param name="view">The view matrix.</param>
        /// <param name="projection">The projection matrix.</param>
        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = meshColor;

            GraphicsDevice device = effect.GraphicsDevice;
            // Sets default depth testing for this draw and leaves it set on the device.
            device.DepthStencilState = DepthStencilState.Default;

            device.SetVertexBuffer(vertexBuffer);
            device.Indices = wireIndexBuffer;                              // use a wireframe index buffer

            effect.CurrentTechnique.Passes[0].Apply();
            // Draws lineCount lines from the two vertices starting at index 0.
            device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, vertexCount, 0, lineCount);
        }
        #endregion
    }
}
