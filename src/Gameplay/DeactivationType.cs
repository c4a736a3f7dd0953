namespace ValtaRa.Gameplay
{
    /// <summary>
    /// Which pool a deactivated entity returns to. Players and enemies are numbered like their
    /// model indices (0 to 8), because Entity.Deactivate casts ModelIndex to this type.
    /// </summary>
    public enum DeactivationType
    {
        Player1 = 0,
        Player2 = 1,
        Player3 = 2,
        Player4 = 3,

        Enemy1 = 4,
        Enemy2 = 5,
        Enemy3 = 6,
        Enemy4 = 7,
        Enemy5 = 8,

        PlayerProjectile,
        EnemyProjectile
    }
}
