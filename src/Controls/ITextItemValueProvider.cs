/*
 * Text formatting values that an editor reads and writes on a text item, with flags telling
 * whether alignment, font styles and font effects are available.
 */
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Controls
{
    interface ITextItemValueProvider
    {
        bool ContentAlignAvailable { get; }
        MovieStudioAlign ContentAlign { get; set; }

        bool FontStylesAvailable { get; }
        string Text { get; set; }
        string FontFamily { get; set; }
        int FontStyles { get; set; }
        int FontSize { get; set; }
        MovieStudioColor FontColor { get; set; }

        bool FontEffectsAvailable { get; }
        TextItemData.FontEffect Effect { get; set; }
    }
}
