using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Physics
{
    public static class CollisionLib3D
    {
        /// <summary>
        /// Computes a pickray
        /// </summary>
        /// <returns>Pickray</returns>
        public static Ray CalculateCursorRay(Vector3 nearSource, Vector3 farSource, Viewport viewport, Matrix viewMatrix, Matrix projectionMatrix)
        {
            #region Near and Far Clip
            // Use Viewport.Unproject to tell what those mean in 3D space.
            Vector3 nearPoint = viewport.Unproject(nearSource, projectionMatrix, viewMatrix, Matrix.Identity);
            // Using Matrix.Identity as the world matrix puts both points in world space.
            // nearSource and farSource should share X and Y and differ only in depth, with Z
            // between 0 and 1.
            Vector3 farPoint = viewport.Unproject(farSource, projectionMatrix, viewMatrix, Matrix.Identity);
            #endregion

            // Find the direction vector that goes from the nearPoint to the farPoint and normalize it…
            Vector3 direction = farPoint - nearPoint;
            // Equal near and far points give a zero vector, which normalizes to NaN components.
            direction.Normalize();

            // …and then create a new ray using nearPoint as the source.
            return new Ray(nearPoint, direction);
        }

        /// <summary>
        /// Checks to see if the ray had interesected the triangle
        /// </summary>
        public static void CheckTriangleRayIntersect(ref Ray ray, ref Vector3 vertex0, ref Vector3 vertex1, ref Vector3 vertex2, out float? result)
        {
            #region Find Vectors for two edges sharing vertex0
            // Find vectors for two edges sharing vertex0
            Vector3 edge1, edge2;

            Vector3.Subtract(ref vertex1, ref vertex0, out edge1);
            Vector3.Subtract(ref vertex2, ref vertex0, out edge2);
            #endregion

            #region Calculating that to Divide By
            // Begin calculating determinant - also used to calculate U parameter
            Vector3 pvec;
            Vector3.Cross(ref ray.Direction, ref edge2, out pvec);

            // If determinant is near zero, ray lies in plane of triangle
            float det;
            // det is negative when the ray meets the back face. Both signs pass, so triangles are
            // hit from either side.
            Vector3.Dot(ref edge1, ref pvec, out det);

            // float.Epsilon is the smallest positive float, so only a determinant of practically
            // zero is rejected.
            if (det > -float.Epsilon && det < float.Epsilon)
            {
                result = null;
                return;
            }

            float detInv = 1f / det;
            #endregion

            #region Calculating the U Vector
            // Calculate distance from vertex0 to ray origin
            Vector3 tvec;
            Vector3.Subtract(ref ray.Position, ref vertex0, out tvec);

            // Calculate U parameter and test bound
            float u;
            Vector3.Dot(ref tvec, ref pvec, out u);
            // u and v are the barycentric weights of vertex1 and vertex2. The hit is inside only
            // when u >= 0, v >= 0 and u + v <= 1.
            u *= detInv;

            // The intersection lies outside of the triangle
            if (u < 0 || u > 1)
            {
                result = null;
                return;
            }
            #endregion

            #region Calcualting the V Vector
            // Prepare to test V parameter
            Vector3 qvec;
            Vector3.Cross(ref tvec, ref edge1, out qvec);

            // Calculate V parameter and test bound
            float v;
            Vector3.Dot(ref ray.Direction, ref qvec, out v);
            v *= detInv;

            if (v < 0 || u + v > 1)
            {
                result = null;
                return;
            }
            #endregion

            #region Calculate the Intersection Point
            // Get intersection point
            float distance;
            Vector3.Dot(ref edge2, ref qvec, out distance);
            // This is the distance from the ray origin along its direction. With the normalized
            // direction from CalculateCursorRay, it is in world units.
            distance *= detInv;

            // Finally!
            if (distance < 0)
            {
                // A negative distance means the triangle lies behind the ray origin.
                result = null;
                return;
            }
            #endregion

            result = distance;
        }
    }
}
