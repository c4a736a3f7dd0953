namespace ValtaRa
{
    /// <summary>
    /// Positions in the menus' item lists, in the order the menus add their items. The main menu
    /// adds New Game 0 to Exit 6, then Ok 7, Cancel 8 (shown with the prompt) and Buy Game 9; the
    /// options menu adds Mute Music 0, Adjust HUD 1 and its help label 2.
    /// </summary>
    public enum GUIItemLabel
    {
        StartButton = 0,
        ContinueGame = 5,
        ExitGame = 6,
        OkayButton = 7,
        PromptLabel = 8,
        BuyGameButton = 9,

        MuteMusicButton = 0,
        AdjustHUDLabel = 2
    }
}
