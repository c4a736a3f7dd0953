/*
 * Implements a GameState whose Begin, End and Update do nothing, and whose Draw clears the shared
 * device to black and runs an empty sprite batch pass.
 */
namespace ValtaRa
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class DefaultGameState : GameState
    {
        public void Begin()
        {
        }

        public void Draw(GameTime gameTime)
        {
            GameManager.device.Clear(Color.Black);
            GameManager.spriteBatch.Begin();
            GameManager.spriteBatch.End();
        }

        public void End()
        {
        }

        public void Update(GameTime gameTime)
        {
        }
    }
}
