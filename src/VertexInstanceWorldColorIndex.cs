/*
 * Describes one 80-byte vertex-buffer record: four floats followed by a world matrix. Fields are
 * laid out in declaration order so the byte offsets in VertexDeclaration match the struct's
 * memory. Both constructors set every field, including the matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa
{    
    // Vertex declaration
    public struct VertexInstanceWorldColorIndex : IVertexType
    {   
        /// <summary>
        /// Field order is the layout: ColorIndex, DrawBool, padding and Alpha fill bytes 0 to 15,
        /// and World fills bytes 16 to 79. Reordering or adding a field breaks the declaration.
        /// </summary>
        public float ColorIndex;        
        public float DrawBool;
        float padding;

        public float Alpha;

        public Matrix World;

        /// <summary>
        /// The four floats reach the shader as one Color element, and World as four rows tagged
        /// BlendWeight 0 to 3; the element sizes give an 80-byte stride.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            // color index, draw flag, padding and alpha packed in one vector
            new VertexElement(0,  VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
            
            // Matrix4 World transform (4x4 matrix = 4x vector)

            new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
            new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
            new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
            new VertexElement(64, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3)
        );

        public VertexInstanceWorldColorIndex(int colorIndex, int drawbool, float alpha)
        {
            World = Matrix.Identity;

            this.ColorIndex = colorIndex;
            this.DrawBool = drawbool;
            // padding is filled with alpha too, so the third component of the Color element equals
            // Alpha.
            this.padding = alpha;
            this.Alpha = alpha;
        }
        public VertexInstanceWorldColorIndex(int colorIndex, int drawbool, float alpha, Matrix world)
        {
            World = world;

            this.ColorIndex = colorIndex;
            this.DrawBool = drawbool;
            this.padding = alpha;
            this.Alpha = alpha;
        }
        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
