/*
 * Adapter that exposes a TextItemData through ITextItemValueProvider. Every value property reads
 * and writes straight through to the wrapped item, so edits made through the provider land on that
 * item at once. The three availability flags are fixed at true for alignment, font styles and font
 * effects.
 */
using System.Windows;
using System.Windows.Media.Effects;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Controls
{
    internal class TextItemDataValueProvider : ITextItemValueProvider
    {
        /// <summary>
        /// Held for the provider's whole lifetime; the constructor does not check it, so a null
        /// item fails on the first property access.
        /// </summary>
        private TextItemData m_Item;

        public TextItemDataValueProvider(TextItemData item)
        {
            m_Item = item;
        }

        public bool ContentAlignAvailable { get { return true; } }
        public bool FontStylesAvailable { get { return true; } }
        public bool FontEffectsAvailable { get { return true; } }

        public MovieStudioAlign ContentAlign { get { return m_Item.ContentAlign; } set { m_Item.ContentAlign = value; } }
        public string Text { get { return m_Item.Text; } set { m_Item.Text = value; } }
        public string FontFamily { get { return m_Item.FontFamily; } set { m_Item.FontFamily = value; } }
        public int FontStyles { get { return m_Item.FontStyles; } set { m_Item.FontStyles = value; } }
        public int FontSize { get { return m_Item.FontSize; } set { m_Item.FontSize = value; } }
        public MovieStudioColor FontColor { get { return m_Item.FontColor; } set { m_Item.FontColor = value; } }
        public TextItemData.FontEffect Effect { get { return m_Item.Effect; } set { m_Item.Effect = value; } }
    }
}
