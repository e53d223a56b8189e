/*
 * Shows a theme subtitle on the timeline, with a caption and the subtitle data it stands for. One
 * constructor builds fresh data from a theme definition, the other wraps existing data. In both,
 * the control is its own DataContext and takes the fixed subtitle row height.
 */
using System.Windows;
using MovieStudio.Classes;
using MovieStudio.Dialogs;
using MovieStudio.Interop;
using MovieStudio.Interop.ItemData;
using MovieStudio.TimelineControls;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for ThemeSubtitleItem.xaml
    /// </summary>
    public partial class ThemeSubtitleItem
    {
        private string m_sDisplayName;
        private MovieStudio.Interop.ItemData.ThemeItemDataSubtitle m_data;

        public ThemeSubtitleItem(MovieStudio.Interop.ThemeXml.ThemeItem themeItem)
        {
            InitializeComponent();
            DataContext = this;

            // The caption stays empty if the main window's user control is not yet available.
            m_sDisplayName = "";
            if (MainWindow.Instance.m_mainWindowUserControl != null)
            {
                m_sDisplayName = MainWindow.Instance.m_mainWindowUserControl.GetThemeDisplayNameFromThemeItem(themeItem);
            }

            // The factory may return the subtitle-with-text variant, but the caption here stays
            // the theme's display name.
            m_data = TimelineControls.Classes.ItemDataFactory.CreateThemeItemDataSubtitleFromTheme(themeItem);
            Height = GlobalDefines.timeline_subtitleitem_height;
        }

        public ThemeSubtitleItem(ThemeItemDataSubtitle data)
        {
            InitializeComponent();
            DataContext = this;

            m_data = data;
            Height = GlobalDefines.timeline_subtitleitem_height;

            // Unlike the theme constructor, this one requires the main window's user control to
            // exist. If the data carries text, that text replaces the theme name as the caption.
            m_sDisplayName = MainWindow.Instance.m_mainWindowUserControl.GetThemeDisplayNameFromThemeItemDataSubtitle(data);
            ThemeItemDataSubtitleWithText t = data as ThemeItemDataSubtitleWithText;
            if (t != null)
            {
                m_sDisplayName = t.Text;
            }
        }

        public string Caption
        {
            get
            {
                return m_sDisplayName;
            }
        }

        /// <summary>
        /// Exposed as the base type so the timeline can treat all theme items alike.
        /// </summary>
        public ThemeItemData Data
        {
            get
            {
                return m_data;
            }
        }
    }
}
