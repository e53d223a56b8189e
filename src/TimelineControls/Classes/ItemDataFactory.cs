/*
 * Turns a theme definition into fresh subtitle or background item data. Both methods share one
 * pattern. If the theme has a text layer, the first one found selects the "with text" variant,
 * seeded with localised placeholder text and that layer's font name, colour and size. Otherwise
 * the plain variant is kept. Either way the item gets ReferenceId -1, a start time of 0, the
 * theme's default duration and the theme item's URI.
 */
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using Peru;
using MovieStudio.Interop.ThemeXml;
using Ash_Lang2.Interop;

namespace MovieStudio.TimelineControls.Classes
{
    public class ItemDataFactory
    {
        public static ThemeItemDataSubtitle CreateThemeItemDataSubtitleFromTheme(ThemeItem themeItem)
        {
            ThemeItemDataSubtitle res = new ThemeItemDataSubtitle();

            // The loop stops at the first text layer, so later text layers never affect the font
            // settings.
            for (int i = 0; i < themeItem.ThemeLayerCount; i++)
            {
                ThemeTextLayer tl = themeItem.GetThemeLayer(i) as ThemeTextLayer;
                if (tl != null)
                {
                    res = new ThemeItemDataSubtitleWithText()
                    {
                        Text = Lang._("MovieStudio.ThemeItemDataSubtitleWithText.Defaulttext", "Please enter your text"),
                        FontName = tl.FontName,
                        FontColor = tl.FontColor,
                        FontSize = tl.FontSize

                    };
                    break;
                }
            }

            res.ReferenceId = -1;
            res.StartTime = 0.0;
            res.Duration = themeItem.DefaultDuration;

            Uri themeURI = themeItem.ThemeItemURI;
            themeURI.MakeRelative(Moviestudio.Instance.ThemeBaseURI);
            res.URI = themeURI;
            return res;
        }

        /// <summary>
        /// Mirrors the subtitle method. The background placeholder contains a line break, so it
        /// shows as two lines.
        /// </summary>
        public static ThemeItemDataBackground CreateThemeItemDataBackgroundFromTheme(ThemeItem themeItem)
        {
            ThemeItemDataBackground res = new ThemeItemDataBackground();

            for (int i = 0; i < themeItem.ThemeLayerCount; i++)
            {
                ThemeTextLayer tl = themeItem.GetThemeLayer(i) as ThemeTextLayer;
                if (tl != null)
                {
                    res = new ThemeItemDataBackgroundWithText()
                    {
                        Text = Lang._("MovieStudio.ThemeItemDataBackgroundWithText.Defaulttext", "Please enter your\nmultiline text"),
                        FontName = tl.FontName,
                        FontColor = tl.FontColor,
                        FontSize = tl.FontSize

                    };
                    break;
                }
            }

            res.ReferenceId = -1;
            res.StartTime = 0.0;
            res.Duration = themeItem.DefaultDuration;

            Uri themeURI = themeItem.ThemeItemURI;
            themeURI.MakeRelative(Moviestudio.Instance.ThemeBaseURI);
            res.URI = themeURI;
            return res;
        }
    }
}
