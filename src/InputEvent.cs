/*
 * Holds one input event as a read-only pair: the player it came from and its event type.
 */
using Microsoft.Xna.Framework;

namespace ValtaRa
{
    class InputEvent
    {
        internal readonly PlayerIndex PlayerIndex;
        internal readonly InputEventType EventType;

        internal InputEvent(PlayerIndex index, InputEventType eventType)
        {
            PlayerIndex = index;
            EventType = eventType;
        }
    }
}
