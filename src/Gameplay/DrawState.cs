namespace ValtaRa.Gameplay
{
    /// <summary>
    /// Whether an entity takes part in the game: Active entities move, collide and are drawn;
    /// Inert ones wait in their pool.
    /// </summary>
    public enum DrawState
    {
        Inert,
        Active
    }
}
