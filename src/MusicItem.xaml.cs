/*
 * A timeline control for one audio item that shows the audio file name as its bound Caption. The
 * default constructor starts with an empty AudioItemData; the data constructor and setAudioUri
 * install data and refresh the caption, and the PropertyChanged event then updates bound views.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MovieStudio
{
    public partial class MusicItem : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The initializer runs for both constructors; the data constructor replaces it right away.
        /// </summary>
        Interop.ItemData.AudioItemData m_data = new Interop.ItemData.AudioItemData();
        string m_sDisplayName;

        public MusicItem()
        {
            InitializeComponent();
            DataContext = this;
            Height = Classes.GlobalDefines.timeline_musicitem_height;
            // Set directly without a notification, since nothing can be bound yet.
            m_sDisplayName = string.Empty;
        }

        public MusicItem(Interop.ItemData.AudioItemData data)
        {
            InitializeComponent();
            m_data = data;
            DataContext = this;
            Height = Classes.GlobalDefines.timeline_musicitem_height;
            updateDisplayName();
        }

        void updateDisplayName()
        {
            // With no URI the caption is empty rather than null.
            if (m_data.URI != null)
            {
                m_sDisplayName = m_data.URI.Filename;
            }
            else
            {
                m_sDisplayName = string.Empty;
            }
            firePropertyChanged("Caption");
        }

        public string Caption
        {
            get
            {
                return m_sDisplayName;
            }
        }

        public void setAudioUri(Peru.Uri uri, double duration)
        {
            // A new instance replaces the old one instead of changing it, so a reference taken
            // earlier from Data keeps the previous URI and duration.
            m_data = new Interop.ItemData.AudioItemData();
            m_data.Init(uri, duration);
            updateDisplayName();
        }

        public Interop.ItemData.AudioItemData Data
        {
            get
            {
                return m_data;
            }
        }

        /*******/
        /* MVC */
        /*******/

        /// <summary>
        /// This event is fired when all registered views should update themselves.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void firePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
    }
}
