using Microsoft.Xna.Framework;

namespace ValtaRa
{
    /// <summary>
    /// One screen of the game. Begin runs once when the state is entered, Update and Draw once a
    /// frame while it is current, and End once when it is left.
    /// </summary>
    public interface GameState
    {
        void Begin();
        void Update(GameTime gameTime);
        void Draw(GameTime gameTime);
        void End();
    }
}
