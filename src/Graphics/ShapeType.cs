/*
 * Seven shape kinds, numbered without gaps from 0 to 6.
 */
namespace ValtaRa.Graphics
{
    public enum ShapeType
    {
        Sphere = 0,
        Cone = 1,
        Pyramid = 2,
        Cylinder = 3,
        Box = 4,
        Line = 5,
        Billboard = 6
    }
}
