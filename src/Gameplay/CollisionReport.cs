/*
 * Holds one collision between two indices, with its type and a deactivation flag. The defaults are
 * -1 indices and the Null type, and both constructors clear NeedsDeactivation.
 */
using Microsoft.Xna.Framework;

namespace ValtaRa.Gameplay
{
    public class CollisionReport
    {
        public int Collider;
        public int Collidee;
        public CollisionType CollisionType;
        public bool NeedsDeactivation;
        
        public CollisionReport()
        {
            Collider = Collidee = -1;
            CollisionType = CollisionType.Null;
            NeedsDeactivation = false;
        }

        public CollisionReport(int collider, int collidee, CollisionType collisionType)
        {
            Collider = collider;
            Collidee = collidee;
            CollisionType = collisionType;
            NeedsDeactivation = false;
        }
    }
}
