/*
 * A flat set of commands, each numbered implicitly in the order it is declared, counting from 0.
 */
namespace ValtaRa.MenuSystem
{
    public enum GUICommand
    {
        /// <summary>
        /// Null is first, so it is 0 and any unset GUICommand field reads as Null.
        /// </summary>
        Null,
        
        Name,
        
        ExitProgram,
        ExitGame,
        ExitState,

        ShowMouseCursor,
        HideMouseCursor,

        MainMenu,
        ContinueGame,
        InstructionsMenu,
        OptionsMenu,
        ScoresMenu,
        CreditsMenu,

        NewGame,
        RestartGame,

        OpenPanel,

        Cancel,
        Ok,
        
        MuteMusic,
        MuteSound,

        AdjustHUD,

        BuyGame,

        SignInMenu,

        /// <summary>
        /// The explicit numbers in the names are only part of the names; these members still take
        /// the next sequential values.
        /// </summary>
        SR_800x600, 
        SR_1024x768,
        SR_1280x720, 
        SR_1280x800, 
        SR_1280x1024, 
        SR_1680x1050, 
        SR_1920x1080, 
        SR_1920x1200,

        VSyncToggle, 
        FullScreenToggle, 
        LoadDefaultDisplaySettings,

        BloomToggle,

        NewModel, 
        NewMesh,

        SaveLevel,
        LoadLevel,

        /// <summary>
        /// Members listed on one line still each get their own next value, in left-to-right order.
        /// </summary>
        AddAction, SubtractAction, LevelAction, ReplaceAction, PaintAction, EraseAction, UniformAction, FillAction,

        ModelingMode, TexturingMode, RegionMode, ObjectMode,

        TextureLayer0, TextureLayer1, TextureLayer2, TextureLayer3, 

        /// <summary>
        /// Inserting a member anywhere shifts the value of every member after it.
        /// </summary>
        ToggleBrushStyle, ToggleBrushShape, BrushSizeIncrease, BrushSizeDecrease, BrushFallOffIncrease, BrushFallOffDecrease, 
        BrushStrengthIncrease, BrushStrengthDecrease, ShowWireFrame, LevelIncrement, LevelDecrement
    }
}
