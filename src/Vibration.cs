using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa
{
    /// <summary>
    /// Gamepad rumble. Nothing starts a vibration yet, so Update has no timer to run down.
    /// </summary>
    public static class Vibration
    {
        public static void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Turns off both motors of all four pads.
        /// </summary>
        public static void StopAllVibrations()
        {
            for (int i = 0; i < 4; i++)
            {
                GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
            }
        }
    }
}
