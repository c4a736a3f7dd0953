using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace ValtaRa
{
    /// <summary>
    /// What drives a player slot.
    /// </summary>
    public enum InputDevice
    {
        Gamepad,
        KeyboardMouse
    }

    /// <summary>
    /// Reads the four gamepads and the keyboard once a frame: Begin before the frame's update, End
    /// after it. "RP" means released last frame and pressed now, "PR" pressed last frame and
    /// released now. While no gamepad is connected at slot 0, the keyboard and mouse drive that
    /// slot as if they were its pad: Enter A, Escape B, X X, Y Y, keypad 8/2/4/6 the D-pad, the
    /// left mouse button held the right stick (towards the cursor from the screen centre) and the
    /// right mouse button LeftShoulder. The keyboard player moves with W/A/S/D and aims with the
    /// mouse in PlayerEntity itself.
    /// </summary>
    public static class Input
    {
        /// <summary>
        /// How far the left stick must be pushed to move a menu cursor.
        /// </summary>
        const float menuStickThreshold = 0.5f;

        static readonly Buttons[] allButtons = Enum.GetValues<Buttons>();

        static KeyboardState prevKS;
        static KeyboardState currKS;

        static GamePadState[] prevPadGPS = new GamePadState[4];
        static GamePadState[] currPadGPS = new GamePadState[4];
        static GamePadState[] currGPS = new GamePadState[4];

        static Buttons[] prevButtons = new Buttons[4];
        static Buttons[] currButtons = new Buttons[4];

        /// <summary>
        /// Buttons still held from before ClearAllGamepadStates; they count as up until released.
        /// </summary>
        static Buttons[] clearedButtons = new Buttons[4];

        static bool[] padConnected = new bool[4];

        public static bool GamePadDisconnected { get; set; }

        public static int PlayersNotSignedIn = 4;

        public static bool[] SignedInPlayers = new bool[4];

        public static void Begin()
        {
            currKS = Keyboard.GetState();

            for (int i = 0; i < 4; i++)
            {
                currPadGPS[i] = GamePad.GetState((PlayerIndex)i);

                if (padConnected[i] != currPadGPS[i].IsConnected)
                {
                    padConnected[i] = currPadGPS[i].IsConnected;
                    GamePadDisconnected = !padConnected[i];
                }

                currGPS[i] = GetDevice(i) == InputDevice.KeyboardMouse ? keyboardMouseState() : currPadGPS[i];

                Buttons down = 0;
                foreach (Buttons button in allButtons)
                {
                    if (currGPS[i].IsButtonDown(button))
                    {
                        down |= button;
                    }
                }
                clearedButtons[i] &= down;
                currButtons[i] = down & ~clearedButtons[i];
            }
        }

        public static void End()
        {
            prevKS = currKS;
            for (int i = 0; i < 4; i++)
            {
                prevPadGPS[i] = currPadGPS[i];
                prevButtons[i] = currButtons[i];
            }
        }

        public static InputDevice GetDevice(int playerIndex)
        {
            if (playerIndex == 0 && !currPadGPS[0].IsConnected)
            {
                return InputDevice.KeyboardMouse;
            }
            return InputDevice.Gamepad;
        }

        public static GamePadState GetCurrGPS(int playerIndex)
        {
            return currGPS[playerIndex];
        }

        public static bool ButtonRP(int playerIndex, Buttons button)
        {
            return (prevButtons[playerIndex] & button) == 0 && (currButtons[playerIndex] & button) == button;
        }

        public static bool ButtonPR(int playerIndex, Buttons button)
        {
            return (prevButtons[playerIndex] & button) == button && (currButtons[playerIndex] & button) == 0;
        }

        public static bool KeyPR(Keys key)
        {
            return prevKS.IsKeyDown(key) && currKS.IsKeyUp(key);
        }

        public static bool Back(int playerIndex)
        {
            return ButtonRP(playerIndex, Buttons.Back);
        }

        public static bool Start(int playerIndex)
        {
            return ButtonRP(playerIndex, Buttons.Start);
        }

        public static bool LStickMenuUp(int playerIndex)
        {
            return prevPadGPS[playerIndex].ThumbSticks.Left.Y <= menuStickThreshold
                && currPadGPS[playerIndex].ThumbSticks.Left.Y > menuStickThreshold;
        }

        public static bool LStickMenuDown(int playerIndex)
        {
            return prevPadGPS[playerIndex].ThumbSticks.Left.Y >= -menuStickThreshold
                && currPadGPS[playerIndex].ThumbSticks.Left.Y < -menuStickThreshold;
        }

        /// <summary>
        /// Forgets every button press: buttons held now count as up until they are released.
        /// </summary>
        public static void ClearAllGamepadStates()
        {
            for (int i = 0; i < 4; i++)
            {
                clearedButtons[i] |= currButtons[i];
                currButtons[i] = 0;
                prevButtons[i] = 0;
            }
        }

        static GamePadState keyboardMouseState()
        {
            MouseState mouse = Mouse.GetState();

            Vector2 rightStick = Vector2.Zero;
            if (mouse.LeftButton == ButtonState.Pressed)
            {
                rightStick = new Vector2(mouse.X - Definitions.ScreenWidth / 2, Definitions.ScreenHeight / 2 - mouse.Y);
                if (rightStick != Vector2.Zero)
                {
                    rightStick.Normalize();
                }
            }

            Buttons buttons = 0;
            if (currKS.IsKeyDown(Keys.Enter)) buttons |= Buttons.A;
            if (currKS.IsKeyDown(Keys.Escape)) buttons |= Buttons.B;
            if (currKS.IsKeyDown(Keys.X)) buttons |= Buttons.X;
            if (currKS.IsKeyDown(Keys.Y)) buttons |= Buttons.Y;
            if (mouse.RightButton == ButtonState.Pressed) buttons |= Buttons.LeftShoulder;

            GamePadDPad dPad = new GamePadDPad(
                currKS.IsKeyDown(Keys.NumPad8) ? ButtonState.Pressed : ButtonState.Released,
                currKS.IsKeyDown(Keys.NumPad2) ? ButtonState.Pressed : ButtonState.Released,
                currKS.IsKeyDown(Keys.NumPad4) ? ButtonState.Pressed : ButtonState.Released,
                currKS.IsKeyDown(Keys.NumPad6) ? ButtonState.Pressed : ButtonState.Released);

            return new GamePadState(new GamePadThumbSticks(Vector2.Zero, rightStick), new GamePadTriggers(0f, 0f),
                new GamePadButtons(buttons), dPad);
        }
    }
}
