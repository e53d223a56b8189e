/*
 * Binding context for one video item. It holds a normalize-analyzer progress value and a map of
 * thumbnails keyed by timestamp. Changes to the progress value and each added image raise
 * PropertyChanged. Every access to the image map locks the map itself, and the getter hands out a
 * copy, so callers can enumerate it without holding the lock.
 */
using System.Collections.Generic;
using MovieStudio.Interop.ItemData;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.ComponentModel;

namespace MovieStudio.Classes
{
    public class VideoItemDataDataContext : INotifyPropertyChanged
    {
        public static readonly string VideoImagesPropertyName = "VideoImages";
        public double NormalizeAnalyzerProgress
        {
            get
            {
                return m_fNormalizeAnalyzerProgress;
            }
            set
            {
                m_fNormalizeAnalyzerProgress = value;
                this.firePropertyChanged("NormalizeAnalyzerProgress");
            }
        }

        public VideoItemData VideoItemData
        {
            get { return m_videoItemData; }
            // Raises no change notification, unlike NormalizeAnalyzerProgress.
            set { m_videoItemData = value; }
        }

        private VideoItemData m_videoItemData;
        private double m_fNormalizeAnalyzerProgress;

        /// <summary>
        /// Clearing raises no PropertyChanged, so bound views are not told the images are gone.
        /// </summary>
        public void ClearVideoImages() 
        {
            lock(m_videoImages)
                m_videoImages.Clear();
        }

        public Dictionary<double, ImageSource> VideoImages
        {
            get
            {
                Dictionary<double, ImageSource> l = null;
                lock (m_videoImages)
                {
                    l = new Dictionary<double, ImageSource>(m_videoImages);       //make a copy
                }
                return l;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a timestamp already present. The notification
        /// is raised after the lock is released.
        /// </summary>
        public void PutTimestampedImage(double timestamp,ImageSource image)
        {
            lock (m_videoImages) 
            {
                m_videoImages.Add(timestamp, image);
            }
            firePropertyChanged(VideoImagesPropertyName);
        }

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected void firePropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion



        private Dictionary<double, ImageSource> m_videoImages = new Dictionary<double, ImageSource>();
    }
}
