/*
 * Represents one media file in a list, with its size, labels, preview image, duration, frame rate,
 * resolution and pixel aspect. The public constructor checks the file against the camstudio_cursor
 * file type and picks a picture worker or a video worker to match. It then queues that worker with
 * ItemPreviewResolver. While m_worker is non-null the item counts as loading. The blocking getters
 * such as Duration and Width wait in EnsureItemInitialized until the worker is cleared, while the
 * Async getters return whatever is stored now. updatePreviewAndDuration stores the results,
 * finishedWorker clears the worker and caches good items, and PropertyChanged tells bound views
 * what changed.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Threading;

using Ash_Lang2.Interop;

using MovieStudio.Interop;
using Peru;
using Common;

namespace MovieStudio.Classes.AccordionItems
{
    /// <summary>
    /// Holds common listbox item data
    /// </summary>
    [Serializable]
    public class VideoPreviewItem : IUriBasedPreviewItem, INotifyPropertyChanged
    {
        #region PROPERTY_CHANGED
        /// <summary>
        /// Marked NonSerialized so subscribers are not written with the item; after deserialization
        /// it is null, which every raise checks for.
        /// </summary>
        [NonSerialized]
        private PropertyChangedEventHandler m_propertyChangedHandler;

        /// <summary>
        /// Explicit add/remove accessors keep the delegate in a named field, so that field can
        /// carry the NonSerialized attribute.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { m_propertyChangedHandler += value; }
            remove { m_propertyChangedHandler -= value; }
        }
        #endregion

        /// <summary>
        /// Field initializers run for both constructors, so this holds the full name of the
        /// assembly that created the object.
        /// </summary>
        protected String m_sAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().FullName;

        protected BitmapSourceSerializable m_previewImage = null;
        
        /// <summary>
        /// Non-null means a preview load is still pending; it drives IsLoading and ends the wait
        /// loops once cleared.
        /// </summary>
        [NonSerialized]
        protected ItemPreviewResolverWorker m_worker = null;
        protected Peru.Uri m_uri;
        protected long m_nFileSize;
        protected String m_sLabel;
        protected bool m_bSelected;
        protected double m_fDuration;
        protected bool m_bError;

        /// <summary>
        /// No worker is created or queued here, so the item counts as already loaded and
        /// EnsureItemInitialized returns at once.
        /// </summary>
        internal VideoPreviewItem()
        {
        }

        public VideoPreviewItem(Peru.Uri uri)
        {
            m_bSelected = false;
            m_uri = uri;
            m_nFileSize = 0;

            // The size stays 0 when the file does not exist.
            if (Peru.System.FileExists(uri))
                m_nFileSize = Peru.System.GetFileSize(uri);

            m_sLabel = Peru.Pathes.GetFileNameWithoutExtension(uri);
            m_sLabelWithExtension = Peru.Pathes.GetFilename(uri);

            m_bError = false;

            // Only files recognised as the camstudio_cursor type get the picture worker; every
            // other file gets the video worker.
            if ( MainWindow.Instance.GuessCanHandleFile(uri, new Filetypes[] { Filetypes.camstudio_cursor } ) )
            {
                m_worker = new PicturePreviewItemWorker(this);
            }
            else
            {
                m_worker = new VideoPreviewItemWorker(this);
            }

            // Queued only after every field above is set.
            ItemPreviewResolver.Instance.EnqueueItem(m_worker);

            firePropertyChanged("IsLoadingActive");
        }

        public String AssemblyVersion
        {
            get
            {
                return m_sAssemblyVersion;
            }
        }

        public void CancelPendingThreads()
        {
            // A worker removed from the queue never runs, so the item is finished at once as
            // failed, which also keeps it out of the cache.
            if (ItemPreviewResolver.Instance.DequeueItem(m_worker))
            {
                m_bError = true;
                finishedWorker();
            }
        }

        public void MoveWorkerToFront()
        {
            // Asks the resolver to process this item's worker ahead of the others in the queue.
            ItemPreviewResolver.Instance.MoveToFront(m_worker);
        }

        public bool IsLoadingActive
        {
            get
            {
                // True unless the REG_DISABLE_THREADS setting is stored as nonzero; the default is
                // 0.
                return (MainWindow.Instance.LoadInt(GlobalDefines.REG_DISABLE_THREADS, 0) == 0);
            }
        }

        public bool IsLoading
        {
            get
            {
                return (m_worker != null);
            }
        }

        /// <summary>
        /// Only raises the image size notifications so bindings reread the scale; nothing is
        /// reloaded.
        /// </summary>
        public void ReloadThumbnail()
        {
            RefreshSize();
        }

        public bool Error
        {
            get
            {
                return m_bError;
            }
        }

        public double Duration
        {
            get
            {
                // Blocks until loading ends; DurationAsync returns the current value without
                // waiting.
                EnsureItemInitialized();
                return m_fDuration;
            }
        }

        int m_nFrameRateNum = 0;
        public int FrameRateNum
        {
            get
            {
                EnsureItemInitialized();
                return m_nFrameRateNum;
            }
        }

        int m_nFrameRateDen;
        public int FrameRateDen
        {
            get
            {
                EnsureItemInitialized();
                return m_nFrameRateDen;
            }
        }

        int m_nWidth = 0;
        public int Width
        {
            get
            {
                EnsureItemInitialized();
                return m_nWidth;
            }
        }

        int m_nHeight = 0;
        public int Height
        {
            get
            {
                EnsureItemInitialized();
                return m_nHeight;
            }
        }

        /// <summary>
        /// These Async getters never wait and return 0 until updatePreviewAndDuration has run.
        /// </summary>
        public double WidthAsync
        {
            get
            {
                return m_nWidth;
            }
        }

        public double HeightAsync
        {
            get
            {
                return m_nHeight;
            }
        }

        public double DurationAsync
        {
            get
            {
                return m_fDuration;
            }
        }


        /// <summary>
        /// Runs the wait under an endless progress display, then pumps UI events until m_worker is
        /// cleared.
        /// </summary>
        public void EnsureItemInitialized()
        {
            if (m_worker == null)
                return;

            MainWindow.Instance.RunLongOperationWithEndlessProgress(
                () => 
                {
                    EnsureItemInitializedNoProgress();
                }
            );

            // This loop has no timeout of its own; it ends only once m_worker becomes null.
            while (m_worker != null)
            {
                ((AshApplication)Application.Current).DoEvents();
            }

        }

        /// <summary>
        /// If the worker can still be taken out of the queue, it has not run yet, so it runs here
        /// on the calling thread; otherwise this waits for it.
        /// </summary>
        public void EnsureItemInitializedNoProgress()
        {
            if (m_worker == null)
                return;

            // If the worker could not be taken out of the queue, this polls for it to finish: 120
            // polls × 250 ms = 30 s. After that, m_bError is set, m_worker is cleared and the
            // polling stops. Each poll blocks the calling thread.
            if (false == ItemPreviewResolver.Instance.DequeueItem(m_worker))
            {
                // wait for up to 30 seks
                int nTimeOutCounter = 0;
                while (m_worker != null)
                {
                    nTimeOutCounter++;

                    if (nTimeOutCounter > 120)
                    {
                        m_bError = true;
                        m_worker = null;
                        break;
                    }

                    System.Threading.Thread.Sleep(250);
                }
            }
            else
            {
                // perform task syncron
                if (m_worker != null)
                {
                    // m_worker stays set until finishedWorker clears it, so the loop below keeps
                    // pumping events until then.
                    m_worker.doWork();
                }
            }

            // Skipped when no Application object exists, because DoEvents needs the current
            // application.
            while (m_worker != null && Application.Current != null)
            {
                ((AshApplication)Application.Current).DoEvents();
            }

        }

        public double SelectedOpacity
        {
            get
            {
                // Gives 0 or 1, so a binding can hide or show a selection marker.
                if (!m_bSelected)
                    return 0.0f;

                return 1.0f;
            }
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
                // Both notifications are raised even when the value did not change.
                if (m_propertyChangedHandler != null)
                {
                    m_propertyChangedHandler(
                        this,
                        new PropertyChangedEventArgs("Selected")
                        );
                    m_propertyChangedHandler(
                        this,
                        new PropertyChangedEventArgs("SelectedOpacity")
                        );
                }
            }
        }

        public Peru.Uri Uri
        {
            get
            {
                return m_uri;
            }
            set
            {
                // Only the label without extension is recomputed; LabelWithExtension and the file
                // size keep their old values.
                m_uri = value;
                m_sLabel = Peru.Pathes.GetFileNameWithoutExtension(m_uri);
                firePropertyChanged("Label");
                firePropertyChanged("Extension");

                // Resets all metadata to zero with a 0/1 frame rate and a wrapper around a null
                // preview.
                updatePreviewAndDuration(null, 0, 0, 1, 0, 0, 0, 0);
            }
        }

        public String Extension
        {
            get
            {
                // Drops the first character and upper-cases the rest, so ".mp4" gives "MP4"; a
                // one-character extension gives an empty string.
                if (m_uri.HasFileExtension)
                {
                    String sExt = m_uri.FileExtension;
                    if (sExt.Length > 1)
                    {
                        return sExt.Substring(1).ToUpper();
                    }
                }

                return String.Empty;
            }
        }
        
        /// <summary>
        /// Each pixel-aspect field sits above the other property; PixelAspectNum still returns
        /// m_nPixelAspectNum.
        /// </summary>
        private int m_nPixelAspectDen;
        public int PixelAspectNum
        {
            get
            {
                return m_nPixelAspectNum;
            }
        }

        private int m_nPixelAspectNum;
        public int PixelAspectDen
        {
            get
            {
                return m_nPixelAspectDen;
            }
        }


        /// <summary>
        /// Clearing m_worker ends the wait loops in EnsureItemInitialized; only items without an
        /// error go into VideoPreviewItemCache.
        /// </summary>
        internal void finishedWorker()
        {
            // updatePreviewAndDuration always stores a wrapper, even around a null image, so this
            // marks an error only when that method never ran.
            if (m_previewImage == null)
                m_bError = true;

            m_worker = null;
            firePropertyChanged("IsLoading");
            firePropertyChanged("Error");
            if (!m_bError)
            {
                VideoPreviewItemCache.Instance.CacheItem(this);
            }
        }

        /// <summary>
        /// Example: a width of 1920 and a height of 1080 give a ResolutionString of "1920x1080".
        /// IsLoading is raised here too, but it stays true until finishedWorker clears the worker.
        /// </summary>
        internal void updatePreviewAndDuration(BitmapSource preview, double fDuration, int nFrameRateNum, int nFrameRateDen, int nWidth, int nHeight, int nPixelAspectNum, int nPixelAspectDen)
        {
            m_fDuration = fDuration;
            m_previewImage = new BitmapSourceSerializable(preview);

            m_nFrameRateNum = nFrameRateNum;
            m_nFrameRateDen = nFrameRateDen;

            m_nWidth = nWidth;
            m_nHeight = nHeight;
            m_sResolutionString = m_nWidth.ToString()
                + "x"
                + m_nHeight.ToString()
                ;

            m_nPixelAspectNum = nPixelAspectNum;
            m_nPixelAspectDen = nPixelAspectDen;

            firePropertyChanged("Duration");
            firePropertyChanged("DurationAsync");
            firePropertyChanged("PreviewImage");
            firePropertyChanged("FrameRateNum");
            firePropertyChanged("FrameRateDen");
            firePropertyChanged("Width");
            firePropertyChanged("WidthAsync");
            firePropertyChanged("Height");
            firePropertyChanged("HeightAsync");
            firePropertyChanged("ResolutionString");
            firePropertyChanged("PixelAspectNum");
            firePropertyChanged("PixelAspectDen");
            firePropertyChanged("IsLoading");
        }

        /// <summary>
        /// Null until updatePreviewAndDuration runs for the first time.
        /// </summary>
        private string m_sResolutionString = null;
        public String ResolutionString
        {
            get
            {
                return m_sResolutionString;
            }
        }


        private string m_sLabelWithExtension;
        public String Label
        {
            get
            {
                return m_sLabel;
            }
        }

        public String LabelWithExtension
        {
            get
            {
                return m_sLabelWithExtension;
            }
        }

        /// <summary>
        /// Both sizes follow the main window's scale value; a scale of 100 gives a width of 100 and
        /// a height of 120.
        /// </summary>
        public double ImageWidth
        {
            get
            {
                return MainWindow.Instance.GetVideoFileListItemScaleValue();
            }
        }

        public double ImageHeight
        {
            get
            {
                return MainWindow.Instance.GetVideoFileListItemScaleValue() * 1.2;
            }
        }

        public BitmapSource PreviewImage
        {
            get
            {
                if (m_previewImage == null)
                    return null;

                return m_previewImage.Source;
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        internal void firePropertyChanged(string name)
        {
            if (m_propertyChangedHandler != null)
            {
                m_propertyChangedHandler(this, new PropertyChangedEventArgs(name));
            }
        }


        public void RefreshSize()
        {
            firePropertyChanged("ImageWidth");
            firePropertyChanged("ImageHeight");
        }
    }
}
