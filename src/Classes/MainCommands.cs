/*
 * Command identifiers passed to IMainWindowModule.HandleMainCommand.
 */
namespace MovieStudio.Classes
{
    public enum MainCommands
    {
        none = 0,
        undo = 0x1,
        redo = 0x2,
        settings = 0x4,
        exitprogram = 0x8,
        language = 0x10,
        /// <summary>
        /// Not every value is a single bit: 0x11 equals 0x10 | 0x1. A value therefore names one
        /// command only when compared as a whole, not when tested bit by bit.
        /// </summary>
        helpcontents = 0x11,
        helpabout = 0x12,
        itemsplitting = 0x14,
        itemstartend = 0x18,
        itemaddeffect = 0x20,
        itemdelete = 0x21,
        itemnormalize = 0x22,
        itemedittext = 0x24,
        newproject = 0x28,
        loadproject = 0x40,
        saveproject = 0x41,
        saveprojectas = 0x42,
        panelzoomplus = 0x44,
        panelzoomminus = 0x48,
        panelzoomfit = 0x80,
        WindowStateChanged = 0x81,
        
        /// <summary>
        /// The debug commands sit far above all the other values.
        /// </summary>
        Debug_CreateThemeThumbnails = 0x40000000,
        Debug_CreateTextThumbnails = 0x40000001,

    }
}
