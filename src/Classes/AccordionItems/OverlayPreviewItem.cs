/*
 * Describes one text-overlay style (white or black text in three sizes) as an entry in a preview
 * list. The style enum drives both the label and the icon resource. Width and height are read from
 * the main window each time, so RefreshSize only has to raise change events to make bindings pick
 * up a new scale. There are no thumbnails to load, so the thumbnail and thread hooks do little or
 * nothing.
 */
using Ash_Lang2.Interop;
using MovieStudio.TimelinePanel;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MovieStudio.Classes.AccordionItems
{
    public class OverlayPreviewItem : IPreviewItem, INotifyPropertyChanged
    {
        #region propertychanged
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        /// <summary>
        /// Member names are used verbatim in icon file names, so renaming a member requires
        /// renaming its resource file.
        /// </summary>
        public enum OverlayType
        {
            ot_SmallWhiteText,
            ot_MidsizeWhiteText,
            ot_BigWhiteText,
            ot_SmallBlackText,
            ot_MidsizeBlackText,
            ot_BigBlackText
        }

        protected string m_sLabel;
        protected string m_sDefaultText;
        protected bool m_bSelected;
        protected OverlayType m_Type;

        public OverlayPreviewItem(OverlayType type)
        {
            m_bSelected = false;
            m_sDefaultText = Lang._("MovieStudio.OverlayPreviewItem.Defaulttext", "Please enter your text.");
            m_sLabel = utils.OverlayTypeToString(type);
            m_Type = type;
        }

        public string DefaultText
        {
            get { return m_sDefaultText; }
        }

        public bool Selected
        {
            get
            {
                return m_bSelected;
            }
            set
            {
                m_bSelected = value;
                // Also notifies SelectedOpacity so bindings that depend on the selection state
                // update together with Selected.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOpacity"));
                }
            }
        }

        public ImageSource Icon
        {
            get
            {
                // The path is built from the enum name, e.g. ot_BigWhiteText gives
                // "/Resources/textoverlayicon_ot_BigWhiteText.png"; the image is loaded again on
                // every read.
                return utils.getImageSourceFromResourceFile("/Resources/textoverlayicon_" + m_Type.ToString() + ".png", false);
            }
        }

        public string Label
        {
            get
            {
                return m_sLabel;
            }
        }

        public double ImageWidth
        {
            get
            {
                return MainWindow.Instance.GetOverlayFileListItemScaleValue();
            }
        }

        public double ImageHeight
        {
            get
            {
                // Height is always 1.2 times the current width, e.g. a scale value of 100 gives
                // 120.
                return MainWindow.Instance.GetOverlayFileListItemScaleValue() * 1.2;
            }
        }

        public OverlayType Type
        {
            get
            {
                return m_Type;
            }
        }

        public void ReloadThumbnail()
        {
            //we do not have images for single items
            RefreshSize();
        }

        private void firePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Neither size is stored here, so raising the events is enough for bindings to fetch the
        /// main window's current scale.
        /// </summary>
        public void RefreshSize()
        {
            firePropertyChanged("ImageWidth");
            firePropertyChanged("ImageHeight");
        }

        public void CancelPendingThreads()
        {
            //do nothing, no images
        }
    }
}
