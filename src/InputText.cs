namespace ValtaRa
{
    /// <summary>
    /// Text entry for a player's name. GamePlayState holds one; nothing is typed into it yet.
    /// </summary>
    public class InputText
    {
    }
}
