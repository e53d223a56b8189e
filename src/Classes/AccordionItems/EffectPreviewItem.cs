/*
 * Presents one EffectXml as a bindable entry of an effect preview list. The icon comes from the
 * effect's 96-pixel icon URI, and the label comes from the language manager using the effect's
 * text ID, with its default text as fallback. Both image dimensions come from the main window's
 * list scale. Selection and size changes reach bindings through PropertyChanged, and the wrapped
 * EffectXml is exposed only through the IEffectXmlBasedPreviewItem interface.
 */
using System.ComponentModel;
using System.Windows.Media;
using Ash_Lang2;
using Ash_Lang2.Interop;
using MovieStudio.Interop.EffectXml;

namespace MovieStudio.Classes.AccordionItems
{

    public class EffectPreviewItem : IEffectXmlBasedPreviewItem
    {
        #region Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected bool m_bSelected;

        protected EffectXml m_Effectxml;

        #endregion Members

        public EffectPreviewItem(EffectXml effectxml)
        {
            m_bSelected = false;
            m_Effectxml = effectxml;
        }

        public bool Selected
        {
            get
            {
                return m_bSelected;
            }

            set
            {
                // The value is stored and both notifications are raised even when it does not
                // change, so bound views re-read Selected and SelectedOpacity on every assignment.
                m_bSelected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOpacity"));
                }
            }
        }

        /// <summary>
        /// Returns the icon of this effect.
        /// </summary>

        public ImageSource Icon
        {
            get
            {
                Peru.Uri uri = m_Effectxml.GetIconURIForSize(96);
                if (uri != null)
                {
                    // A new bitmap is built on every read of Icon; freezing it makes it read-only,
                    // so WPF can share it across threads.
                    var image = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(uri.ToString()));
                    if (image.CanFreeze)
                    {
                        image.Freeze();
                    }
                    return image;
                }

                return null;
            }
        }

        public string Label
        {
            get
            {
                return AshLangManager.GetLocalString(m_Effectxml.GetTextID(), m_Effectxml.GetDefaultText());
            }
        }

        /// <summary>
        /// Gets the image width in device independend pixels.
        /// </summary>
        public double ImageWidth
        {
            get
            {
                return MainWindow.Instance.GetEffectListItemScaleValue();
            }
        }

        /// <summary>
        /// Gets the image height in device independend pixels.
        /// </summary>
        public double ImageHeight
        {
            get
            {
                // Height is always 1.2 times the width, e.g. a scale value of 100 gives 100 by
                // 120.
                return MainWindow.Instance.GetEffectListItemScaleValue() * 1.2;
            }
        }

        public void RefreshSize()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("ImageWidth"));
                PropertyChanged(this, new PropertyChangedEventArgs("ImageHeight"));
            }
        }

        public void ReloadThumbnail()
        {
            // Only the size is refreshed here: bindings are told to re-read both dimensions, while
            // Icon builds a fresh bitmap on every read anyway.
            RefreshSize();
        }

        #region IEffectXmlBasedPreviewItem Members

        EffectXml IEffectXmlBasedPreviewItem.Xml
        {
            get { return m_Effectxml; }
        }

        #endregion IEffectXmlBasedPreviewItem Members

        public void CancelPendingThreads()
        {
            // nothing to do here so far
        }
    }
}
