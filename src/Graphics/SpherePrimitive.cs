using System;
using System.Collections.Generic;
using System.Linq;

#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace ValtaRa.Graphics
{
    /// <summary>
    /// Renders a directed sphere for a given radius about the Y-axis
    /// Used to represent visually the area of influence
    /// </summary>
    public class SpherePrimitive : PrimitiveShape
    {
        #region Constructors

        /// <summary>
        /// SpherePrimitive Constructor.
        /// </summary>
        /// <param name="device">The graphics device.</param>
        /// <param name="tessellation"></param>
        public SpherePrimitive(GraphicsDevice device,
                      int tessellation)
        {
            // Fewer than three segments cannot enclose a volume, so smaller values are raised to
            // 3.
            if (tessellation < 3)
            {
                tessellation = 3;
            }

            // The mesh is built with radius 0.5, which is diameter 1. A scale passed to
            // UpdateWorld therefore equals the rendered diameter.
            this.ShapeType = ShapeType.Sphere;

            // Setup a mesh vertex and index array for the sphere
            List<VertexPositionNormal> vertices = new List<VertexPositionNormal>();

            // Example: tessellation 3 gives 6 segments around and 2 rings. That is 2 + 2 * 6 = 14
            // vertices and 6 + 12 + 6 = 24 triangles.
            int verticalSegments = tessellation;
            int horizontalSegments = tessellation * 2;

            //Radius of the Sphere
            float radius = 0.5f;

            // Start with a single vertex at the bottom to connect with the bottom cap
            vertices.Add(new VertexPositionNormal(Vector3.Down * radius, Vector3.Down));

            // Create rings of vertices at progressively higher latitudes.
            for (int i = 0; i < verticalSegments - 1; i++)
            {
                // Rings run from -90 + 180/verticalSegments degrees up to 90 -
                // 180/verticalSegments, skipping both poles. With 3 segments the rings sit at -30
                // and +30 degrees.
                float latitude = ((i + 1) * MathHelper.Pi /
                                            verticalSegments) - MathHelper.PiOver2;

                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);

                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < horizontalSegments; j++)
                {
                    float longitude = j * MathHelper.TwoPi / horizontalSegments;

                    float dx = (float)Math.Cos(longitude) * dxz;
                    float dz = (float)Math.Sin(longitude) * dxz;

                    // For a sphere centred at the origin, the unit normal equals the direction to
                    // the surface point.
                    Vector3 normal = new Vector3(dx, dy, dz);

                    vertices.Add(new VertexPositionNormal(normal * radius, normal));
                }
            }

            // Finish with a single vertex at the top to connect with the top cap
            vertices.Add(new VertexPositionNormal(Vector3.Up * radius, Vector3.Up));
            // Indices are 16-bit shorts, so the vertex count must stay at or below 32767. That
            // holds up to tessellation 128, which gives 32514 vertices.
            vertexCount = vertices.Count;

            // Create a VertexBuffer and populate it with the generated vertices
            vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormal), vertices.Count, BufferUsage.None);
            vertexBuffer.SetData<VertexPositionNormal>(vertices.ToArray());

            // Create an Indices array and populate it with some arrangement of the vertices
            List<short> indices = new List<short>();

            //Triangle Fan for the Bottom
            for (short i = 0; i < horizontalSegments; i++)
            {
                indices.Add(0);
                // Vertex 0 is the bottom pole and the first ring starts at index 1. The modulo
                // wraps the last segment back to the ring's first vertex.
                indices.Add((short)(1 + (i + 1) % horizontalSegments));
                indices.Add((short)(1 + i));
            }

            //Triangle Strips for the Center Segment
            for (int i = 0; i < verticalSegments - 2; i++)
            {
                for (int j = 0; j < horizontalSegments; j++)
                {
                    //Y based indexes
                    int currentRow = i;
                    // Ring r starts at vertex 1 + r * horizontalSegments. The loop stops at
                    // verticalSegments - 2 because the last ring has no ring above it.
                    int nextRow = i + 1;

                    //X based indexes
                    int currentOnCircle = j;
                    int nextOnCircle = (j + 1) % horizontalSegments;

                    //Top Triangle
                    indices.Add((short)(1 + currentRow * horizontalSegments + currentOnCircle));
                    indices.Add((short)(1 + currentRow * horizontalSegments + nextOnCircle));
                    indices.Add((short)(1 + nextRow * horizontalSegments + currentOnCircle));

                    //Bottom Triangle
                    indices.Add((short)(1 + currentRow * horizontalSegments + nextOnCircle));
                    indices.Add((short)(1 + nextRow * horizontalSegments + nextOnCircle));
                    indices.Add((short)(1 + nextRow * horizontalSegments + currentOnCircle));
                }
            }

            //Triangle Fan for the top
            for (int i = 0; i < horizontalSegments; i++)
            {
                // The top pole is the last vertex. The top ring is the horizontalSegments vertices
                // just before it, walked backwards from Count - 2.
                indices.Add((short)(vertices.Count - 1));
                indices.Add((short)(vertices.Count - 2 - (i + 1) % horizontalSegments));
                indices.Add((short)(vertices.Count - 2 - i));
            }

            triangleCount = indices.Count / 3;
            
            meshIndexBuffer = new IndexBuffer(device, typeof(short), indices.Count, BufferUsage.None);
            meshIndexBuffer.SetData<short>(indices.ToArray());
            InitializeEffect(device);
        }

        #endregion

        /// <summary>
        /// Update the world transforms for the shape.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="scale"></param>
        public override void UpdateWorld(Vector3 position, Vector3 rotation, Vector3 scale)
        {
            //Scale
            world.M11 = scale.X;
            world.M22 = scale.Y;
            world.M33 = scale.Z;

            //Position
            world.M41 = position.X;
            world.M42 = position.Y;
            world.M43 = position.Z;

            // Only the diagonal and translation entries are written, so the other entries of world
            // must already be zero.
            world.M44 = 1;
        }
    }
}
