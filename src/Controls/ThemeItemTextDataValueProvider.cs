/*
 * Adapts a ThemeItemDataSubtitleWithText to ITextItemValueProvider. Text, font family, size and
 * color read and write straight through to the wrapped item. Content alignment, font styles and
 * effects are reported as unavailable, and their members throw NotSupportedException. Callers
 * should check the three Available flags before they touch those members.
 */
using System;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Controls
{
    class ThemeItemTextDataValueProvider : ITextItemValueProvider
    {
        private ThemeItemDataSubtitleWithText m_Item;

        public ThemeItemTextDataValueProvider(ThemeItemDataSubtitleWithText item)
        {
            // There is no null check here, so a null item fails only when a pass-through member is
            // first used.
            m_Item = item;
        }

        /// <summary>
        /// Each of these flags returns false, which matches the members below that throw.
        /// </summary>
        public bool ContentAlignAvailable
        {
            get { return false; }
        }

        public bool FontStylesAvailable
        {
            get { return false; }
        }

        public bool FontEffectsAvailable
        {
            get { return false; }
        }

        public MovieStudioAlign ContentAlign
        {
            set { throw new NotSupportedException(); }
            get { throw new NotSupportedException(); }
        }

        public String Text
        {
            get { return m_Item.Text; }
            set { m_Item.Text = value; }
        }

        public String FontFamily
        {
            get { return m_Item.FontName; }
            set { m_Item.FontName = value; }
        }

        public int FontStyles
        {
            set { throw new NotSupportedException(); }
            get { throw new NotSupportedException(); }
        }

        public int FontSize
        {
            get { return m_Item.FontSize; }
            set { m_Item.FontSize = value; }
        }

        public MovieStudioColor FontColor
        {
            // The item stores a system color, so each accessor converts through utils, one way for
            // get and the other way for set.
            get { return Classes.utils.SystemColorToMovieStudioColor(m_Item.FontColor); }
            set { m_Item.FontColor = Classes.utils.MovieStudioColorToSystemMediaColor(value); }
        }

        public TextItemData.FontEffect Effect
        {
            set { throw new NotSupportedException(); }
            get { throw new NotSupportedException(); }
        }
    }
}
