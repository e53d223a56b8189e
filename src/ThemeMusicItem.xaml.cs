/*
 * A timeline music item that can be built from a theme item or from saved ThemeItemDataMusic. The
 * first constructor fills new data, storing the theme item Uri relative to ThemeBaseURI and taking
 * the duration from the first sound layer that opens. The second restores the theme item by
 * resolving the saved Uri and reading its fragment as an item index. Caption relies on that theme
 * item being found.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MovieStudio.Interop;
using MovieStudio.Interop.ThemeXml;
using MovieStudio.Interop.ItemData;
using MovieStudio.Classes;
using MovieStudio.Interop.Audio;
using MovieStudio.Classes.AccordionItems;
using Peru;
using System.Windows.Media.Effects;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Uri = Peru.Uri;


namespace MovieStudio
{
	/// <summary>
	/// Interaktionslogik für ThemeMusicItem.xaml
	/// </summary>
	public partial class ThemeMusicItem : System.Windows.Controls.UserControl
	{
        private String m_sDisplayName;
        
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        MovieStudio.Interop.ItemData.ThemeItemDataMusic m_data = new ThemeItemDataMusic();
        MovieStudio.Interop.ThemeXml.ThemeItem m_themeItem;

        public ThemeMusicItem(ThemeItem themeItem)
		{
			this.InitializeComponent();

            this.DataContext = this;

            m_themeItem = themeItem;

            // A new item starts with a ReferenceId of -1 and at time 0.
            m_data.ReferenceId = -1;
            m_data.StartTime = 0;
            Uri themeItemUri = themeItem.ThemeItemURI;

            // Stored relative to ThemeBaseURI; the data constructor resolves relative Uris against
            // the same base.
            themeItemUri.MakeRelative(Moviestudio.Instance.ThemeBaseURI);
            m_data.URI = themeItemUri;

            try
            {
                // Only the first non-null sound layer is used, because of the break after reading
                // its duration. With no layers, Duration keeps whatever value the new data object
                // has.
                for (int i = 0; i < themeItem.SoundLayerCount; ++i)
                {
                    ThemeSoundLayer soundLayer = themeItem.GetThemeSoundLayer(i);
                    if (soundLayer != null)
                    {
                        Uri uri = new Uri(themeItem.ThemeItemURI, soundLayer.AudioSourceUri);
                        using (var asrc = new AudioSource(uri))
                        {
                            if (!asrc.IsOpened) asrc.Open();
                            m_data.Duration = asrc.Duration;
                            m_data.AudioSourceDuration = m_data.Duration;
                            asrc.Close();
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only Duration is reset here; AudioSourceDuration keeps any value already set.
                m_data.Duration = 0;
                log.Exception(e);
            }

            this.Height = GlobalDefines.timeline_musicitem_height;
            m_sDisplayName = string.Empty;

        }

        public ThemeMusicItem(ThemeItemDataMusic data)
        {
            this.InitializeComponent();

            this.DataContext = this;

            m_data = data;

            this.Height = GlobalDefines.timeline_musicitem_height;

            Uri uri = data.URI;
            int nIndex;
            // A fragment that does not parse gives -1, so no theme item is loaded and Caption
            // stays blank; a fragment that parses to 3 loads theme item 3.
            if (!int.TryParse(uri.Fragment, out nIndex)) nIndex = -1;
            if (nIndex >= 0)
            {
                if (uri.IsRelative)
                {
                    uri = new Uri(Moviestudio.Instance.ThemeBaseURI, uri);
                }

                try
                {
                    ThemeXml themeXml = new ThemeXml(uri);
                    m_themeItem = themeXml.GetThemeItem(nIndex);
                }
                catch (Exception ex)
                {
                    // A failed load is only logged, and m_themeItem stays null.
                    log.Exception(ex);
                }
            }

        }

        public string Caption
        {
            get
            {
                // A found display name is cached. A blank one is not, so the lookup repeats on
                // every read and the localized name is returned. Without a loaded theme item the
                // caption stays blank.
                if (m_themeItem != null && String.IsNullOrWhiteSpace(m_sDisplayName))
                {
                    m_sDisplayName = MainWindow.Instance.m_mainWindowUserControl.GetThemeDisplayNameFromThemeItem(m_themeItem);
                    if (String.IsNullOrWhiteSpace(m_sDisplayName))
                    {
                        return m_themeItem.LocalizedName;
                    }
                }
                return m_sDisplayName;
            }
        }

        /// <summary>
        /// Exposes the music data through its base type ThemeItemData.
        /// </summary>
        public ThemeItemData Data
        {
            get { return m_data; }
        }
    }
}
