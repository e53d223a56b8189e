/*
 * Holds the encoding page's progress values for data binding and raises PropertyChanged with the
 * property's name on assignment. The time, progress and preview setters notify even when the value
 * is unchanged, while Phase notifies only when its value actually changes.
 */
using System.Windows.Media;
using MovieStudio.Classes;
using System.ComponentModel;

namespace MovieStudio.Output.Classes
{
    class EncoderPageDataContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        private void firePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Raises a notification on every set, even when the new value equals the old one.
        /// </summary>
        public double RemainingTimeSeconds
        {
            get
            {
                return m_fRemainingTimeSeconds;
            }
            set
            {
                m_fRemainingTimeSeconds = value;
                firePropertyChanged("RemainingTimeSeconds");
            }
        }
        public double CurrentTimeSeconds
        {
            get
            {
                return m_fCurrentTimeSeconds;
            }
            set
            {
                m_fCurrentTimeSeconds = value;
                firePropertyChanged("CurrentTimeSeconds");
            }
        }
        public double EncoderProgress
        {
            get
            {
                return m_fEncoderProgress;
            }
            set
            {
                m_fEncoderProgress = value;
                firePropertyChanged("EncoderProgress");
            }
        }
        /// <summary>
        /// Replacing the image object raises the notification that makes bindings show the new
        /// preview.
        /// </summary>
        public ImageSource PreviewImage
        {
            get
            {
                return m_previewImageSource;
            }
            set
            {
                m_previewImageSource = value;
                firePropertyChanged("PreviewImage");
            }
        }

        public ProjectEncoder.EncoderPhase Phase
        {
            get
            {
                return m_nPhase;
            }
            set
            {
                // Equal assignments are skipped, so bindings reacting to Phase see only real
                // transitions.
                if (m_nPhase != value)
                {
                    m_nPhase = value;
                    firePropertyChanged("Phase");
                }
            }
        }

        private ImageSource m_previewImageSource;
        private double m_fEncoderProgress;
        private double m_fRemainingTimeSeconds;
        private double m_fCurrentTimeSeconds;
        /// <summary>
        /// Starts at the enum value 0, so assigning that value first raises no notification.
        /// </summary>
        ProjectEncoder.EncoderPhase m_nPhase;

    }
}
