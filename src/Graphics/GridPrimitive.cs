/*
 * Builds a flat wireframe grid centred on the origin at a fixed height and draws it with an unlit
 * effect. The constructor clamps the cell counts and computes the scaled extents. It then writes
 * one vertex pair per grid line into a vertex buffer and fills an index buffer with 0, 1, 2 and so
 * on, so consecutive pairs form lines. Draw binds both buffers and renders them as a line list,
 * using the world matrix and colour held by the base shape.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa.Graphics
{
    public class GridPrimitive : PrimitiveShape
    {
        /// <summary>
        /// Width and Length are the full scaled extents; the four edges are half of them on each
        /// side. For width 2, length 3 and scale 10: Width 20, Length 30, Right 10, Left -10, Front
        /// 15, Back -15.
        /// </summary>
        public readonly float Width;
        public readonly float Length;
        public readonly float Back;
        public readonly float Front;
        public readonly float Left;
        public readonly float Right;

        public GridPrimitive(GraphicsDevice device, uint width, uint length, float height, float scale)
        {
            // Require 1x1 grid at a minimum
            if(width < 1)
            {
                // width and length are unsigned, so these checks only turn zero into one cell.
                width = 1;
            }
            if(length < 1)
            {
                length = 1;
            }

            // Dimensions
            Width = width * scale;
            Length = length * scale;

            // Edges 
            Front = length / 2.0f * scale;
            Back = -Front;
            Right = width / 2.0f * scale;
            Left = -Right;

            Scale = new Vector3(scale, 1.0f, scale);

            #region initialize vertex arrays
            // Each of the width + 1 lines along Z and the length + 1 lines along X needs two
            // vertices: width 2 and length 3 give 6 + 8 = 14 vertices, which form 7 lines.
            VertexPositionNormal[] grid_vertices = new VertexPositionNormal[(width + width + 2) + (length + length + 2)];
            short[] wire_indices = new short[grid_vertices.Length];
            float scaledHeight = height * scale;
            int widthPlusOne = (int)width + 1;
            // The lines along Z fill the front part, one every scale units across the width; each
            // pass writes both endpoints of one.
            for (int i = 0; i < widthPlusOne * 2; i++)
            {
                // The loop's own increment plus the ++i below advance i by two per pass, and
                // integer division i / 2 turns it into the column number. With Left -10 and scale
                // 10, i = 0, 2, 4 give x = -10, 0, 10.
                grid_vertices[i] = new VertexPositionNormal(new Vector3(Left + i / 2 * scale, scaledHeight, Back), Vector3.Up);
                ++i;
                // Copies the X just written, so both ends of the line share it.
                grid_vertices[i] = new VertexPositionNormal(new Vector3(grid_vertices[i - 1].Position.X, scaledHeight, Front), Vector3.Up);
            }
            // The lines along X follow, one every scale units along the length.
            for (int i = 0, widthIndex = widthPlusOne * 2; i < length + 1; i++, widthIndex++)
            {
                // widthIndex starts right after the last Z-line vertex (6 in the example). Rows
                // sit at z = Back + i × scale, giving -15, -5, 5 and 15.
                grid_vertices[widthIndex] = new VertexPositionNormal(new Vector3(Left, scaledHeight, Back + i * scale), Vector3.Up);
                ++widthIndex;
                grid_vertices[widthIndex] = new VertexPositionNormal(new Vector3(Right, scaledHeight, grid_vertices[widthIndex - 1].Position.Z), Vector3.Up);
            }
            // With identity indices, the line list pairs vertices 0–1, 2–3 and so on.
            for (short i = 0; i < wire_indices.Length; i++)
            {
                wire_indices[i] = i;
            }
            #endregion

            #region create vertex buffers
            vertexCount = grid_vertices.Length;
            vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormal), grid_vertices.Length, BufferUsage.None);
            vertexBuffer.SetData<VertexPositionNormal>(grid_vertices);
            // The grid has no triangles and no mesh index buffer; it exists only as lines.
            triangleCount = 0;
            meshIndexBuffer = null;

            // Two indices per line.
            lineCount = wire_indices.Length / 2;
            wireIndexBuffer = new IndexBuffer(device, typeof(short), wire_indices.Length, BufferUsage.None);
            wireIndexBuffer.SetData<short>(wire_indices);
            #endregion

            #region initialize effect
            InitializeEffect(device);
            // Set after InitializeEffect so these values override what it configured; with
            // lighting off, the colour comes from DiffuseColor without shading.
            effect.LightingEnabled = false;
            effect.PreferPerPixelLighting = false;
            #endregion
        }

        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = meshColor;

            GraphicsDevice gd = effect.GraphicsDevice;
            // Sets default depth testing before drawing, so the lines are depth-tested whatever
            // state earlier draws left behind.
            gd.DepthStencilState = DepthStencilState.Default;

            gd.SetVertexBuffer(vertexBuffer);
            gd.Indices = wireIndexBuffer;
            
            effect.CurrentTechnique.Passes[0].Apply();
            // Draws lineCount lines starting at index 0, over all vertexCount vertices.
            gd.DrawIndexedPrimitives(PrimitiveType.LineList, 0, 0, vertexCount, 0, lineCount);
        }
    }
}
