/*
 * Defines a 24-byte vertex made of a position and a normal, three floats each, with a matching
 * VertexDeclaration so arrays of it can fill a vertex buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa
{
    // Vertex declaration
    public struct VertexPositionNormal : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;

        /// <summary>
        /// Offsets follow field order, with Position at byte 0 and Normal at byte 12; reordering
        /// the fields would break this.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            // Normal is the vector normal to the lit surface
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0)
        );

        public VertexPositionNormal(Vector3 position, Vector3 normal)
        {
            Position = position;
            Normal = normal;
        }
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
