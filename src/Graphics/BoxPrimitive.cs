/*
 * Builds the geometry of a one-unit cube once, in the constructor, into three GPU buffers: 24
 * position-normal vertices, 36 triangle indices and 24 line indices. The stored counts
 * vertexCount, triangleCount and lineCount are kept equal to what those buffers hold, and the
 * effect is set up only after all three are filled.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace ValtaRa.Graphics
{
	/// <summary>
	/// Represents a 1-unit cube centered at the origin. Has 16-bit
	/// index buffers.
	/// </summary>
	public class BoxPrimitive : PrimitiveShape
	{
		#region Constructor
		public BoxPrimitive(GraphicsDevice device)
		{
			ShapeType = ShapeType.Box;

			// A box has eight corners...
			Vector3 topLeftFront = new Vector3(-0.5f, 0.5f, -0.5f);
			// Front corners sit at z = -0.5 and back corners at z = +0.5, which matches XNA's
			// Vector3.Forward (0,0,-1) used as the front face normal.
			Vector3 topRightFront = new Vector3(0.5f, 0.5f, -0.5f);
			Vector3 topLeftBack = new Vector3(-0.5f, 0.5f, 0.5f);
			Vector3 topRightBack = new Vector3(0.5f, 0.5f, 0.5f);
			Vector3 botLeftFront = new Vector3(-0.5f, -0.5f, -0.5f);
			Vector3 botRightFront = new Vector3(0.5f, -0.5f, -0.5f);
			Vector3 botLeftBack = new Vector3(-0.5f, -0.5f, 0.5f);
			Vector3 botRightBack = new Vector3(0.5f, -0.5f, 0.5f);

			// Each face gets its own four vertices instead of sharing the eight corners, so every
			// vertex carries its face's normal: 6 faces × 4 = 24.
			VertexPositionNormal[] verts = new VertexPositionNormal[24];

			//Top of Box
			verts[0] = new VertexPositionNormal(topLeftFront,
				Vector3.Normalize(Vector3.Up));
			// The axis vectors are already unit length, so Normalize returns them unchanged.
			verts[1] = new VertexPositionNormal(topRightFront,
				Vector3.Normalize(Vector3.Up));
			verts[2] = new VertexPositionNormal(topLeftBack,
				Vector3.Normalize(Vector3.Up));
			verts[3] = new VertexPositionNormal(topRightBack,
				Vector3.Normalize(Vector3.Up));

			//Bottom of Box
			verts[4] = new VertexPositionNormal(botLeftFront,
				Vector3.Normalize(Vector3.Down));
			verts[5] = new VertexPositionNormal(botRightFront,
				Vector3.Normalize(Vector3.Down));
			verts[6] = new VertexPositionNormal(botLeftBack,
				Vector3.Normalize(Vector3.Down));
			verts[7] = new VertexPositionNormal(botRightBack,
				Vector3.Normalize(Vector3.Down));

			//Right side of box
			verts[8] = new VertexPositionNormal(topRightBack,
				Vector3.Normalize(Vector3.Right));
			verts[9] = new VertexPositionNormal(topRightFront,
				Vector3.Normalize(Vector3.Right));
			verts[10] = new VertexPositionNormal(botRightBack,
				Vector3.Normalize(Vector3.Right));
			verts[11] = new VertexPositionNormal(botRightFront,
				Vector3.Normalize(Vector3.Right));

			//Left side of the box
			verts[12] = new VertexPositionNormal(topLeftFront,
				Vector3.Normalize(Vector3.Left));
			verts[13] = new VertexPositionNormal(topLeftBack,
				Vector3.Normalize(Vector3.Left));
			verts[14] = new VertexPositionNormal(botLeftFront,
				Vector3.Normalize(Vector3.Left));
			verts[15] = new VertexPositionNormal(botLeftBack,
				Vector3.Normalize(Vector3.Left));

			//Back of the box
			verts[16] = new VertexPositionNormal(topLeftBack,
				Vector3.Normalize(Vector3.Backward));
			verts[17] = new VertexPositionNormal(topRightBack,
				Vector3.Normalize(Vector3.Backward));
			verts[18] = new VertexPositionNormal(botLeftBack,
				Vector3.Normalize(Vector3.Backward));
			verts[19] = new VertexPositionNormal(botRightBack,
				Vector3.Normalize(Vector3.Backward));

			//Front of the box
			verts[20] = new VertexPositionNormal(topRightFront,
				Vector3.Normalize(Vector3.Forward));
			verts[21] = new VertexPositionNormal(topLeftFront,
				Vector3.Normalize(Vector3.Forward));
			verts[22] = new VertexPositionNormal(botRightFront,
				Vector3.Normalize(Vector3.Forward));
			verts[23] = new VertexPositionNormal(botLeftFront,
				Vector3.Normalize(Vector3.Forward));

			vertexCount = 24;

			// The buffer is sized from vertexCount, so that count is set before the buffer is
			// created.
			vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormal),
				vertexCount, BufferUsage.None);

			vertexBuffer.SetData(verts);

			// Each face is two triangles of six indices; the top uses (0,1,2) and (3,2,1). The
			// bottom lists its pairs in mirrored order, (5,4,7), so its winding is reversed for
			// the face that points down. Every value is below 24, which fits in a 16-bit short.
			short[] inds = new short[36]
                    {0,1,2,3,2,1,	//Top
                    5,4,7,6,7,4,		//Bottom
                    8,9,10,11,10,9,		//Right
                    12,13,14,15,14,13,  //Left
                    16,17,18,19,18,17,	//Back
                    20,21,22,23,22,21}; //Front

			// 36 indices at 3 per triangle gives 12 triangles.
			triangleCount = 12;

			meshIndexBuffer = new IndexBuffer(device, typeof(short), inds.Length,
				BufferUsage.None);

			meshIndexBuffer.SetData(inds);

			//24 indices = (12 lines) x (2 verts / line) 
			short[] wireIndices = new short[24]
                                  //top of cube
                                  {0,1,1,3,
                                   3,2,2,0,
                                   //bottom of cube
                                   4,5,5,7,
                                   7,6,6,4,
                                   //Verical lines connecting top and bottom
                                   1,5,
                                   2,6,
                                   0,4,
                                   3,7};

			// The wire indices only use vertices 0–7, the top and bottom faces, because those
			// already hold all eight corners. That gives 12 edges.
			lineCount = 12;

			// The size is fixed at 24 here and must match wireIndices.Length.
			wireIndexBuffer = new IndexBuffer(device, typeof(short), 24,
				BufferUsage.None);

			wireIndexBuffer.SetData(wireIndices);


			//Default Effect init.
			InitializeEffect(device);
		}
		#endregion
	}
}
