/*
 * Collects world matrices for instanced drawing in four fixed-size buckets chosen by an index from
 * 0 to 3. Models append matrices with AddWorldMatrix while drawing. A consumer reads a bucket's
 * Count and then takes its array with GetArray, which also zeroes that count so the next round
 * starts empty. Any other index is ignored, counts as 0 or yields null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValtaRa.Graphics
{
    public static class Instances
    {
        #region Fields

        /// <summary>
        /// Capacities of 200, 300, 200 and 300 limit how many matrices a bucket can take between
        /// GetArray calls; one more than that fails on the array write.
        /// </summary>
        private static Matrix[] blueInstanceTransforms = new Matrix[200];
        private static Matrix[] greenInstanceTransforms = new Matrix[300];
        private static Matrix[] redInstanceTransforms = new Matrix[200];
        private static Matrix[] violetInstanceTransforms = new Matrix[300];
        private static int blueCount = 0;
        private static int greenCount = 0;
        private static int redCount = 0;
        private static int violetCount = 0;
        private static Matrix[] instanceBones;

        #endregion

        #region count
        /// <summary>
        /// Must be read before GetArray, since GetArray resets the count to zero.
        /// </summary>
        public static int Count(int index)
        {
            switch (index)
            {
                case 0:
                    return blueCount;
                case 1:
                    return greenCount;
                case 2:
                    return redCount;
                case 3:
                    return violetCount;
                default:
                    return 0;
            }
        }
        #endregion

        /// <summary>
        /// Keeps the reference to the bones array as passed.
        /// </summary>
        public static void Initialize(Matrix[] bones)
        {
            instanceBones = bones;
        }

        #region add world matrix
        /// <summary>
        /// This is used in each model's DrawInstanced method. Call in Draw method first
        /// </summary>
        public static void AddWorldMatrix(int index, ref Matrix world)
        {
            // Writes at the current count, then increments it. For example, with greenCount at 3,
            // index 1 fills slot 3 and makes the count 4.
            switch (index)
            {
                case 0:
                    blueInstanceTransforms[blueCount] = world;
                    ++blueCount;
                    return;
                case 1:
                    greenInstanceTransforms[greenCount] = world;
                    ++greenCount;
                    return;
                case 2:
                    redInstanceTransforms[redCount] = world;
                    ++redCount;
                    return;
                case 3:
                    violetInstanceTransforms[violetCount] = world;
                    ++violetCount;
                    return;
                default:
                    return;
            }
        }
        #endregion

        /// <summary>
        /// Returns the bucket's own array, not a copy, and zeroes its count. Entries are therefore
        /// valid only up to the Count read beforehand, and the next AddWorldMatrix calls overwrite
        /// them from slot 0.
        /// </summary>
        public static void GetArray(int index, out Matrix[] instances)
        {
            switch (index)
            {
                case 0:
                    instances = blueInstanceTransforms;
                    blueCount = 0;
                    return;
                case 1:
                    instances = greenInstanceTransforms;
                    greenCount = 0;
                    return;
                case 2:
                    instances = redInstanceTransforms;
                    redCount = 0;
                    return;
                case 3:
                    instances = violetInstanceTransforms;
                    violetCount = 0;
                    return;
                default:
                    instances = null;
                    return;
            }
        }
    }
}
