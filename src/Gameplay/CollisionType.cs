namespace ValtaRa.Gameplay
{
    /// <summary>
    /// The pair of entity kinds in a collision report; Null marks an unused report.
    /// </summary>
    public enum CollisionType
    {
        Null,
        PlayerEnemy,
        PlayerProjectile,
        EnemyProjectile,
        ProjectileWall
    }
}
