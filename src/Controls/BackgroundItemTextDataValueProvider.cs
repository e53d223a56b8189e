/*
 * Adapts a ThemeItemDataBackgroundWithText to ITextItemValueProvider, so text editing code can
 * work on a background item. Text, font family, font size and font color pass straight through to
 * the wrapped item, with color converted in both directions on each access. Content alignment,
 * font styles and effects are reported as unavailable, and their properties throw
 * NotImplementedException.
 */
using MovieStudio.Interop.ItemData;
using MovieStudio.Classes;

namespace MovieStudio.Controls
{
    class BackgroundItemTextDataValueProvider : ITextItemValueProvider
    {
        private ThemeItemDataBackgroundWithText m_Item;

        /// <summary>
        /// The item must not be null, or the first property access throws NullReferenceException.
        /// </summary>
        public BackgroundItemTextDataValueProvider(ThemeItemDataBackgroundWithText item)
        {
            m_Item = item;
        }

        #region ITextItemValueProvider Members

        /// <summary>
        /// All three flags are false, so callers must check them before touching ContentAlign,
        /// FontStyles or Effect, which throw.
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
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public string Text
        {
            get
            {
                return m_Item.Text;
            }
            set { m_Item.Text = value; }
        }

        public string FontFamily
        {
            get
            {
                return m_Item.FontName;
            }
            set { m_Item.FontName = value; }
        }

        public int FontStyles
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public int FontSize
        {
            get { return m_Item.FontSize; }
            set { m_Item.FontSize = value; }
        }

        public MovieStudioColor FontColor
        {
            get
            {
                // Converted on every get and set; no converted value is kept here.
                return utils.SystemColorToMovieStudioColor(m_Item.FontColor);
            }
            set { m_Item.FontColor = utils.MovieStudioColorToSystemMediaColor(value); }
        }

        public TextItemData.FontEffect Effect
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        #endregion
    }
}
