/*
 * Wraps a theme XML description as a selectable preview item for a bound list. Selection state is
 * held here, and the id and label are read from the XML. Image size comes from the main window's
 * scale value, and the preview picture is loaded from a theme.png file next to the theme file each
 * time it is read. Changes are announced through PropertyChanged so bound views re-read the
 * values; RefreshSize and ReloadThumbnail only announce the two size properties.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using MovieStudio.Classes;
using MovieStudio.Interop.ThemeXml;
using Peru;

namespace MovieStudio.Classes.AccordionItems
{
    public class ThemeMainPreviewItem : IThemeXmlBasedPreviewItem
    {
        protected bool m_bSelected;
        protected ThemeXml m_ThemeMainXml;

        public ThemeMainPreviewItem(ThemeXml themeMainXml)
        {
            m_bSelected = false;
            m_ThemeMainXml = themeMainXml;
        }


        public bool Selected
        {
            get { return this.m_bSelected; }
            set
            {
                this.m_bSelected = value;

                // Notifies both "Selected" and "SelectedOpacity", so a binding on either name
                // re-reads. This runs on every set, even when the value is unchanged.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOpacity"));
                }
            }
        }
        
        public String ThemeTextId
        {
            get { return this.m_ThemeMainXml.TextID; }
        }
        public String Label
        {
            get { return this.m_ThemeMainXml.LocalizedName; }
        }
        
        public double ImageWidth
        {
            get { return MainWindow.Instance.GetEffectListItemScaleValue(); }
        }
        public double ImageHeight
        {
            // Height is the shared scale value times 1.2, so a scale of 100 gives 120.
            get { return MainWindow.Instance.GetEffectListItemScaleValue() * 1.2; }
        }
        
        public ImageSource PreviewImage
        {
          
            get
            {
                // Builds the URI of theme.png in the folder that holds the theme file. The image
                // is loaded anew on every get, and null is returned when the file is absent.
                Peru.Uri previewImageURI = new Peru.Uri(m_ThemeMainXml.ThemeURI.ParentFolderURI, new Peru.Uri(@"theme.png"));
                if (Peru.System.FileExists(previewImageURI) == true)
                {
                   return utils.LoadImageWithFreeImage(previewImageURI);
                }

                return null;
            }
        }
        
        /// <summary>
        /// Raises change notifications for both size properties so bindings re-query the current
        /// scale value. Nothing happens when there are no subscribers.
        /// </summary>
        public void RefreshSize()
        {
            // force refresh
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ImageWidth"));
                PropertyChanged(this, new PropertyChangedEventArgs("ImageHeight"));
            }
        }
       
        public void ReloadThumbnail()
        {
            // Reloading the thumbnail only refreshes the size bindings; the picture itself is
            // loaded again only when PreviewImage is read.
            RefreshSize();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ThemeXml Xml
        {
            get
            {
                return this.m_ThemeMainXml;
            }
        }

        public void CancelPendingThreads()
        {
        }
    }
}
