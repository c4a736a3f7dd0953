/*
 * Assigns fixed integer slots to eleven models: players take 0 to 3, enemies 4 to 8, the arena 9
 * and the projectile 10.
 */
namespace ValtaRa.Gameplay
{
    public enum ModelIndices
    {
        Player1                             = 0, 
        Player2                             = 1, 
        Player3                             = 2, 
        Player4                             = 3, 
        
        Enemy1                              = 4, 
        Enemy2                              = 5, 
        Enemy3                              = 6, 
        Enemy4                              = 7, 
        Enemy5                              = 8, 

        Arena                               = 9, 

        /// <summary>
        /// The values have no gaps, so an array holding one entry per member needs 11 slots.
        /// </summary>
        Projectile                          = 10
    }
}
