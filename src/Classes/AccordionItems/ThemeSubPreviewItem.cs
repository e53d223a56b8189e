/*
 * Wraps one ThemeItem as a selectable preview entry for a list, exposing its label, a preview
 * image and a size taken from the main window's scale. Each change the view shows is pushed
 * through PropertyChanged: Selected raises two notifications and RefreshSize raises the two size
 * notifications, while the values themselves are computed fresh on every read.
 */
using System;
using System.Linq;
using MovieStudio.Interop.ThemeXml;
using System.ComponentModel;
using System.Windows.Media;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace MovieStudio.Classes.AccordionItems
{
    public class ThemeSubPreviewItem : IThemeItemBasedPreviewItem, INotifyPropertyChanged
    {
        protected Boolean m_bSelected;
        protected ThemeItem m_ThemeItem;

        public ThemeSubPreviewItem(ThemeItem themeItem)
        {
            m_bSelected = false;
            m_ThemeItem = themeItem;
        }

        #region IPreiewItem

        public Boolean Selected
        {
            get { return m_bSelected; }
            set {
                // Notifications fire on every assignment, even when the value is unchanged, and
                // only when a handler is subscribed; SelectedOpacity is announced as well so a
                // binding on it is re-read together with Selected.
                m_bSelected = value;
                
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOpacity"));
                }
            }
        }

        /// <summary>
        /// overrides the default IPreviewItem ThemeSubPreviewItems allows music items
        /// </summary>
        public Boolean IsMusicItem
        {
            get { return m_ThemeItem.ThemeType == ThemeItem.ThemeTypeEnum.MUSIC; }
        }
        /// <summary>
        /// returns the PreviewGraphic
        /// if there is no preview file, null will be returned
        /// Preview is '.png', but in reality, it can be any fileType from video files up to images
        /// </summary>
        public ImageSource PreviewImage
        {
            get
            {
                // Non-music items look for a sibling image, the fragment of the item URI plus
                // ".png", resolved against the item's parent folder. If that file is absent the
                // getter falls through to null, while music items always get the bundled
                // folder_music icon.
                if (m_ThemeItem.ThemeType != ThemeItem.ThemeTypeEnum.MUSIC)
                {
                    string sFilename = m_ThemeItem.ThemeItemURI.Fragment;
                    Peru.Uri uri = new Peru.Uri(m_ThemeItem.ThemeItemURI.ParentFolderURI, new Peru.Uri(sFilename + ".png"));

                    if (Peru.System.FileExists(uri))
                    {
                        return MovieStudio.Classes.utils.LoadImageWithFreeImage(uri);
                    }
                }
                else
                {
                    return MovieStudio.Classes.utils.getImageSourceFromResourceFile("/Resources/folder_music.png", false);
                }

                // no preview found (png nonexistent)
                return null;
            }
        }

        /// <summary>
        /// returns the text/label to display (bottom of itemitem)
        /// </summary>
        public string Label
        {
            get { return m_ThemeItem.LocalizedName; }
        }

        public double ImageWidth
        {
            get { return MainWindow.Instance.GetThemeSubListItemScaleValue(); }
        }

        public double ImageHeight
        {
            // Height is 1.2 times the width, both from the same scale value; a scale of 100 gives
            // a 100 by 120 image.
            get { return MainWindow.Instance.GetThemeSubListItemScaleValue() * 1.2; }
        }

        public void RefreshSize()
        {
            // Width and height are read live from the main window, so raising these two
            // notifications is what makes bound views pick up a new scale.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ImageWidth"));
                PropertyChanged(this, new PropertyChangedEventArgs("ImageHeight"));
            }
        }

        public void ReloadThumbnail()
        {
            RefreshSize();
        }

        #endregion

        #region IThemeItemBasedPreviewItem

        public ThemeItem Item
        {
            get { return m_ThemeItem; }
        }
        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region IUnloadable

        public void CancelPendingThreads()
        {
        }

        #endregion

    }
}
