namespace ValtaRa.Gameplay
{
    /// <summary>
    /// What an ActivationReport asks EntityActivationMgr to do; Null marks an unused report.
    /// </summary>
    public enum ActivationType
    {
        Null,
        Player,
        Enemy,
        Projectile,
        SpreadFireProjectile,
        ExplosionEmitter,
        EjectedObjects
    }
}
