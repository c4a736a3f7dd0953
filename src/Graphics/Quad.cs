/*
 * Builds a flat four-vertex rectangle in the z = 0 plane, centered on the origin, and draws it
 * filled and optionally outlined with effect. A constructor sizes the rectangle from a texture's
 * aspect ratio or the caller's, setData fills the vertex buffer and both index buffers, and
 * InitializeEffect runs after that. UpdateBillboard turns the quad toward a camera by rebuilding
 * world from position and scale, and Draw renders with whatever world currently holds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Graphics
{
    // Creates a 3D Quad. Can use <texture> if initialized to generate dimensions
    public class Quad : PrimitiveShape
    {
        public Quad(GraphicsDevice device, Texture2D texture)
        {
            meshColor = Color.White.ToVector3();
            vertexCount = 4;
            triangleCount = 2;
            lineCount = 4;
            Wireframe = false;

            // These are half-extents, so without a texture the quad spans 1 by 1.
            Vector2 size = new Vector2(0.5f);

            // texture specified and set size
            if (texture != null)
            {
                // Normalizing keeps only the aspect ratio, and halving puts each corner 0.5 from
                // the center. A 256 by 128 texture gives half-extents of about (0.447, 0.224), a
                // quad about 0.894 by 0.447.
                size = new Vector2(texture.Width, texture.Height);
                size.Normalize();
                Vector2.Multiply(ref size, 0.5f, out size);
            }
 
            setData(device, ref size);
            InitializeEffect(device);

            // The texture is attached to effect only after setData and InitializeEffect have run
            // in this constructor.
            if (texture != null)
            {
                effect.TextureEnabled = true;
                effect.Texture = texture;
            }
        }

        // user specified size
        public Quad(GraphicsDevice device, float width, float height)
        {
            meshColor = Color.White.ToVector3();
            vertexCount = 4;
            triangleCount = 2;
            lineCount = 4;
            Wireframe = false;

            // Create quad with a unit side length
            Vector2 size = new Vector2(width, height);
            // Only the ratio of width to height survives, whatever the units: 4 by 3 gives
            // half-extents (0.4, 0.3), a 0.8 by 0.6 quad.
            size.Normalize();
            Vector2.Multiply(ref size, 0.5f, out size);
            setData(device, ref size);

            InitializeEffect(device);    
        }

        /// Sets up the vertex data for the quad, ready to be used for rendering.

        private void setData(GraphicsDevice device, ref Vector2 size)
        {
            // Corners are 0 top right, 1 top left, 2 bottom right and 3 bottom left, with +X right
            // and +Y up. Texture u runs from +X to -X and v from +Y to -Y, and every normal is +Z.
            VertexPositionNormalTexture[] vertexData = new VertexPositionNormalTexture[vertexCount];

            vertexData[0] = new VertexPositionNormalTexture(
                new Vector3(size.X, size.Y, 0),
                Vector3.Backward,
                new Vector2(0.0f, 0.0f));

            vertexData[1] = new VertexPositionNormalTexture(
                new Vector3(-size.X, size.Y, 0),
                Vector3.Backward,
                new Vector2(1.0f, 0.0f));

            vertexData[2] = new VertexPositionNormalTexture(
                new Vector3(size.X, -size.Y, 0),
                Vector3.Backward,
                new Vector2(0.0f, 1.0f));

            vertexData[3] = new VertexPositionNormalTexture(
                new Vector3(-size.X, -size.Y, 0),
                Vector3.Backward,
                new Vector2(1.0f, 1.0f));

            // Set the vertex data

            vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertexCount, BufferUsage.None);
            vertexBuffer.SetData(vertexData);

            // Create the indices for a trilist primitive (the mesh)

            short[] indexData = new short[6];
            // The two triangles, (0,1,2) and (1,3,2), share the 1 to 2 diagonal and wind the same
            // way.
            indexData[0] = 0;
            indexData[1] = 1;
            indexData[2] = 2;
            indexData[3] = 1;
            indexData[4] = 3;
            indexData[5] = 2;

            meshIndexBuffer = new IndexBuffer(device, typeof(short), 6, BufferUsage.None);
            meshIndexBuffer.SetData(indexData);

            // Create the indices for a wireframe

            indexData = new short[8];
            // Filled out of order, the array reads {3,2,0,1,2,0,1,3}. As a line list that gives
            // the edges 3-2, 0-1, 2-0 and 1-3: the four sides without the diagonal, matching
            // lineCount of 4.
            indexData[0] = 3;
            indexData[4] = 2;
            indexData[1] = 2;
            indexData[5] = 0;
            indexData[2] = 0;
            indexData[6] = 1;
            indexData[3] = 1;
            indexData[7] = 3;

            wireIndexBuffer = new IndexBuffer(device, typeof(short), 8, BufferUsage.None);
            wireIndexBuffer.SetData(indexData);
        }

        // Updates the world matrix of the billboard so that it always faces the camera.

        public void UpdateBillboard(ref Vector3 camPosition, ref Matrix camViewMatrix)
        {
            Matrix billboardMatrix;

            // CreateBillboard uses the camera forward only as a fallback when position and
            // camPosition nearly coincide. Otherwise the facing comes from the two positions, with
            // Vector3.Up as the up axis.
            Vector3? forwardVector = camViewMatrix.Forward;
            Vector3 upVector = Vector3.Up;

            Matrix.CreateBillboard(
                ref position,
                ref camPosition,
                ref upVector,
                forwardVector,
                out billboardMatrix);

            // Scale is applied first, so the quad is resized in its own plane before the billboard
            // rotation and the move to position. world is rebuilt from scratch on every call.
            world = Matrix.CreateScale(scale) * billboardMatrix;
        }

        // Draws the billboard.

        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;

            GraphicsDevice device = effect.GraphicsDevice;
            // Depth and blend states are set on the shared device and stay set for whatever is
            // drawn next. Alpha blending lets transparent texels show what lies behind the quad.
            device.DepthStencilState = DepthStencilState.Default;

            device.BlendState = BlendState.AlphaBlend;

            device.SetVertexBuffer(vertexBuffer);
            device.Indices = meshIndexBuffer;

            // Effect parameters reach the device only when a pass is applied, so this must follow
            // the World, View and Projection assignments.
            effect.CurrentTechnique.Passes[0].Apply();

            // Draws triangleCount (2) triangles over vertexCount (4) vertices, starting at the
            // first index.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vertexCount, 0, triangleCount);

            if (Wireframe && lineCount > 0)
            {
                // The second Apply sends this white emissive color to the device, and it remains
                // set on effect after this call.
                effect.EmissiveColor = new Vector3(1, 1, 1);

                device.Indices = wireIndexBuffer;

                effect.CurrentTechnique.Passes[0].Apply();

                // Draws the four outline edges from wireIndexBuffer over the filled faces.
                device.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, vertexCount, 0, lineCount);
            }
        }
    }
}
