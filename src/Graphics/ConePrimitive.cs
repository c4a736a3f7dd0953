/*
 * Builds a cone one unit tall (Y from −.5 to .5) with base radius .5. Vertex 0 is the apex, and
 * vertices 1 to tessellation form the base ring. The solid index buffer holds the side triangles
 * followed by a base fan, and a separate line index buffer serves wireframe drawing. The effect is
 * set up last.
 */
#region Using

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

#endregion

namespace ValtaRa.Graphics
{
    /// <summary>
    /// A cone primitive; low tessellations produce a pyramid.
    /// </summary>
    public class ConePrimitive : PrimitiveShape
    {
        /// <summary>
        /// Constructs a new cone primitive.
        /// </summary>
		public ConePrimitive(GraphicsDevice device, int tessellation)
        {
            // Tessellation is clamped to at least 3; a value of 4 gives a pyramid with a square
            // base.
            if (tessellation < 3)
                tessellation = 3;
            if (tessellation < 5)
                ShapeType = ShapeType.Pyramid;
            else
                ShapeType = ShapeType.Cone;


            VertexPositionNormal[] vertices = new VertexPositionNormal[tessellation + 1];

            vertices[0] = new VertexPositionNormal(new Vector3(0, .5f, 0), Vector3.Normalize(Vector3.Up));

            float angle = 0;

            for (int i = 1; i < vertices.Length; i ++)
            {
                // Ring vertex i sits at angle i·2π/tessellation. Its normal leans upward: at angle
                // 0, (1, .707, 0) normalizes to about (.816, .577, 0).
                angle = i * MathHelper.TwoPi / tessellation;
                vertices[i] = new VertexPositionNormal();
                Vector3 temp = 
                    new Vector3((float)Math.Cos(angle), (float)Math.Cos(MathHelper.PiOver4), (float)Math.Sin(angle));
                vertices[i].Position = new Vector3(temp.X * .5f, -.5f, temp.Z * .5f);
                Vector3.Normalize(ref temp, out vertices[i].Normal);
            }
            vertexCount = vertices.Length;
            //Vertex buffer

			vertexBuffer = new VertexBuffer(device, 
                typeof(VertexPositionNormal), 
                vertices.Length, 
                BufferUsage.None);
            vertexBuffer.SetData(vertices);

            // Create a list of triangle indices.
            List<short> solidIndices = new List<short>();

            int j = 0;
            int k = 0;
            for (int i = 0; i < tessellation; i ++)
            {
                solidIndices.Add(0);

                // Side triangle i is the apex plus ring vertices i+1 and i+2, with a wrapped 0
                // bumped to 1. With tessellation 4 (five vertices), i=3 gives (0,4,1), which
                // closes the ring.
                j = (i + 1) % vertices.Length;

                if (j == 0)
                    j++;

                solidIndices.Add((short)j);

                j = (i + 2) % vertices.Length;

                if (j == 0)
                    j++;
                solidIndices.Add((short)j);
            }

            // Fan of base triangles, all sharing ring vertex 1, one for each ring edge that does
            // not touch it; k is pushed up to at least 2 so the apex is never used.
            for (int i = 0; i < tessellation - 2; i++)
            {
                // With tessellation 4, the fan gives (1,3,2) and (1,4,3), so triangleCount is 4 +
                // 2 = 6.
                solidIndices.Add(1);

                k = (i + 3) % vertices.Length;
                for (; k < 2;k++ ) { }
                solidIndices.Add((short)k);

                k = (i + 2) % vertices.Length;
                for (; k < 2; k++) { }
                if (i == tessellation)
                    k++;
                solidIndices.Add((short)k);
            }
            triangleCount = solidIndices.Count / 3;
            //set the smooth shape indices
            meshIndexBuffer = new IndexBuffer(device, 
                typeof(short),
                solidIndices.Count, 
                BufferUsage.None);
            meshIndexBuffer.SetData(solidIndices.ToArray());
            solidIndices.Clear();

            //once we have the data for mesh, we'll do the data for the wireframe indices

            solidIndices = new List<short>();

            j = 0;
            k = 0;
            // Each step adds four indices: the apex to ring vertex i+1, and that vertex to the
            // next, so lineCount is 2·tessellation.
            for (int i = 0; i < tessellation; i++)
            {
                solidIndices.Add(0);

                j = (i + 1) % vertices.Length;

                if (j == 0)
                    j++;

                solidIndices.Add((short)j);

                j = (i + 1) % vertices.Length;

                if (j == 0)
                    j++;

                solidIndices.Add((short)j);

                j = (i + 2) % vertices.Length;

                if (j == 0)
                    j++;
                solidIndices.Add((short)j);

                }
            lineCount = solidIndices.Count / 2;

            wireIndexBuffer = new IndexBuffer(device,
                typeof(short),
                solidIndices.Count,
                BufferUsage.None);
            wireIndexBuffer.SetData(solidIndices.ToArray());


			InitializeEffect(device);
        }
    }
}
