namespace ValtaRa
{
    /// <summary>
    /// The kind of an InputEvent. No event kind is raised or read anywhere yet.
    /// </summary>
    enum InputEventType
    {
    }
}
