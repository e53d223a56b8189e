/*
 * A timeline user control for a theme background item that binds to itself. It keeps the item data
 * and, when one can be found, the ThemeItem the data came from. It is built either from a
 * ThemeItem, whose data the factory creates, or from existing data, whose URI is resolved back to
 * a ThemeItem. Caption and the preferred insert position read that ThemeItem and fall back when it
 * is missing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MovieStudio.Classes;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.ThemeXml;
using Common.Logging.Interfaces;
using MovieStudio.TimelineControls.Classes;

namespace MovieStudio
{
    /// <summary>
    /// Interaction logic for ThemeBackgroundItem.xaml
    /// </summary>
    public partial class ThemeBackgroundItem : UserControl
    {
        private ThemeItemDataBackground m_data;
        private string m_sDisplayName;
        private ThemeItem m_themeItem;
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        #region Constructors

        public ThemeBackgroundItem(ThemeItem themeItem)
        {
            InitializeComponent();
            DataContext = this;
            m_data = ItemDataFactory.CreateThemeItemDataBackgroundFromTheme(themeItem);
            Height = GlobalDefines.timeline_backgrounditem_height;
            m_sDisplayName = string.Empty;
            m_themeItem = themeItem;
        }

        /// <summary>
        /// This constructor leaves m_sDisplayName null, which Caption treats the same as the blank
        /// value the other constructor sets.
        /// </summary>
        public ThemeBackgroundItem(ThemeItemDataBackground data)
        {
            InitializeComponent();
            DataContext = this;
            m_data = data;
            Height = GlobalDefines.timeline_backgrounditem_height;

            Peru.Uri uri = data.URI;
            int nId;
            // The URI fragment must parse as a non-negative integer theme item ID; any other
            // fragment leaves the theme item unset.
            if (!int.TryParse(uri.Fragment, out nId))
            {
                nId = -1;
            }

            if (nId >= 0)
            {
                if (uri.IsRelative)
                {
                    // A relative URI is resolved against the theme base URI before the theme XML
                    // is loaded.
                    uri = new Peru.Uri(MovieStudio.Interop.Moviestudio.Instance.ThemeBaseURI, uri);
                }

                try
                {
                    ThemeXml themeXml = new ThemeXml(uri);
                    m_themeItem = themeXml.GetThemeItem(nId);
                }
                catch (Exception e)
                {
                    // A failed load is only logged and leaves m_themeItem null, so Caption stays
                    // blank and the default insert position applies.
                    log.Exception(e);
                }
            }
        }

        #endregion Constructors

        #region Properties

        public string Caption
        {
            get
            {
                // A found name is cached; while the lookup returns blank it is retried on every
                // read and the localized theme name is used. Without a loaded theme item the
                // caption stays blank.
                if (m_themeItem != null && string.IsNullOrWhiteSpace(m_sDisplayName))
                {
                    m_sDisplayName = MainWindow.Instance.m_mainWindowUserControl.GetThemeDisplayNameFromThemeItem(m_themeItem);
                    if (string.IsNullOrWhiteSpace(m_sDisplayName))
                    {
                        return m_themeItem.LocalizedName;
                    }
                }

                return m_sDisplayName;
            }
        }

        public ThemeItemData Data
        {
            get { return m_data; }
        }

        #endregion Properties


        public ThemeItem.ThemePositionEnum GetPreferredInsertPosition()
        {
            // An item whose theme could not be loaded has no preferred position.
            return m_themeItem != null ? m_themeItem.ThemePosition : ThemeItem.ThemePositionEnum.themepos_default;
        }
    }
}
