/*
 * Represents one audio file in a preview list and loads its duration in the background. The
 * constructor wraps the item in a worker and queues it with the shared ItemPreviewResolver. While
 * m_worker is non-null the item counts as loading. updateDuration stores the result, and
 * finishedWorker clears the worker and sets Error. Reading Duration blocks until that has
 * happened, by pulling the worker out of the queue and running it inline, or by waiting for it.
 * Every state change is raised through PropertyChanged so bound views refresh.
 */
using Peru;
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop;

namespace MovieStudio.Classes.AccordionItems
{
    using System.ComponentModel;
    using System.Windows.Threading;
    #region class AudioPreviewItem
    /// <summary>
    /// m_worker is NonSerialized, so a deserialized item has no worker and IsLoading reads false.
    /// </summary>
    [Serializable]
    public class AudioPreviewItem : IUriBasedPreviewItem
    {
        /// <summary>
        /// Leaves every field at its default: no worker is queued, and Label and Uri are null.
        /// </summary>
        internal AudioPreviewItem()
        {
        }

        public AudioPreviewItem(Peru.Uri uri)
        {
            m_bSelected = false;
            m_uri = uri;
            m_fDuration = 0;
            // The label is the file name without its extension, and the Uri setter recomputes it
            // the same way.
            m_sLabel = Pathes.GetFileNameWithoutExtension(uri);
            m_bError = false;


            // Preview laden: Worker erzeugen und als Job einreihen
            m_worker = new AudioPreviewItemWorker(this);
            // From here until finishedWorker or the wait timeout clears m_worker, IsLoading is
            // true and Duration blocks.
            ItemPreviewResolver.Instance.EnqueueItem(m_worker);

            firePropertyChanged("IsLoadingActive");
        }

        /// <summary>
        /// A worker this removes from the queue never runs, so the item is finished at once,
        /// without a duration.
        /// </summary>
        public void CancelPendingThreads()
        {
            // If the dequeue fails, m_worker stays set and IsLoading stays true until the running
            // worker completes.
            if (ItemPreviewResolver.Instance.DequeueItem(m_worker))
                finishedWorker();
        }

        public void MoveWorkerToFront()
        {
            ItemPreviewResolver.Instance.MoveToFront(m_worker);
        }

        public bool IsLoadingActive
        {
            get
            {
                // A missing REG_DISABLE_THREADS value reads as 0, so loading counts as active
                // unless the value is set to something non-zero.
                return (MainWindow.Instance.LoadInt(GlobalDefines.REG_DISABLE_THREADS, 0) == 0);
            }
        }

        [NonSerialized]
        protected ItemPreviewResolverWorker m_worker;
        public bool IsLoading
        {
            get
            {
                // This flag alone marks pending work, and every wait loop below spins on it.
                return (m_worker != null);
            }
        }


        public void ReloadThumbnail()
        {
            RefreshSize();
        }


        public string Extension
        {
            get
            {
                if (m_uri.HasFileExtension)
                {
                    string s = m_uri.FileExtension;
                    // The first character is dropped and the rest upper-cased, e.g. ".mp3" gives
                    // "MP3". A one-character extension yields an empty string.
                    if (s.Length > 1)
                        return s.Substring(1).ToUpper();
                }

                return string.Empty;
            }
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
                // Can block the caller and pump UI events until the duration is known or the wait
                // times out.
                EnsureItemInitialized();
                return m_fDuration;
            }
        }

        public double SelectedOpacity
        {
            get
            {
                // Maps the selection to a binding-ready opacity: 0 hides the selection overlay and
                // 1 shows it.
                if (m_bSelected == false)
                    return 0;

                return 1.0;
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
                if (PropertyChanged != null)
                {
                    // SelectedOpacity is derived from the selection, so it is raised together with
                    // Selected.
                    PropertyChanged(this, new PropertyChangedEventArgs("Selected"));
                    PropertyChanged(this, new PropertyChangedEventArgs("SelectedOpacity"));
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
                m_uri = value;
                // Only the label is refreshed. No new worker is queued, so Duration still holds
                // whatever was loaded for the earlier URI.
                m_sLabel = Pathes.GetFileNameWithoutExtension(m_uri);
                firePropertyChanged("Label");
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
                return MainWindow.Instance.GetVideoFileListItemScaleValue();
            }
        }

        public double ImageHeight
        {
            get
            {
                // The height is always 1.2 times the width, e.g. a scale value of 100 gives a 100
                // x 120 image.
                return MainWindow.Instance.GetVideoFileListItemScaleValue() * 1.2;
            }
        }

        public BitmapSource PreviewImage
        {
            get
            {
                // Every audio item shows the same resource icon instead of a per-file thumbnail.
                return utils.getImageSourceFromResourceFile("/Resources/folder_music.png", false);
            }
        }

        // ############################################################################
        private void firePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        // ############################################################################
        public void EnsureItemInitialized()
        {
            // Runs the wait under an endless progress display, then pumps UI events until
            // finishedWorker or the 30-second timeout clears m_worker.
            if (m_worker != null)
            {
                // ui blocken
                MainWindow.Instance.RunLongOperationWithEndlessProgress(() => this.EnsureItemInitializedNoProgress());
                while (m_worker != null)
                {
                    ((Common.AshApplication)Application.Current).DoEvents();
                }
            }
        }

        /// <summary>
        /// If the dequeue succeeds, the work runs synchronously on this thread. If it fails, the
        /// worker is taken to be running already and is polled every 250 ms; after 120 polls Error
        /// is set and m_worker is cleared, so the wait ends.
        /// </summary>
        public void EnsureItemInitializedNoProgress()
        {
            // Hängt ein aktueller Worker mit diesem Item in der Warteschlange?
            if (m_worker != null)
            {
                // Den Worker wegnehmen ...
                if (ItemPreviewResolver.Instance.DequeueItem(m_worker) == false)
                {
                    // warten bis fertig, aber Abbruch nach 30 Sekunden
                    int n = 0;
                    while (m_worker != null)
                    {
                        n++;
                        // 120 polls of 250 ms add up to the 30-second limit. After that the item
                        // is marked as an error, even if the worker finishes later.
                        if (n > 120)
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
                    // ... und ausführen, falls noch zugeordnet
                    if (m_worker != null)
                        m_worker.doWork();
                }
            }

            // warten bis Load-Worker von null auf ein initialisiertes Objekt wechselt
            while (m_worker != null)
                ((Common.AshApplication)Application.Current).DoEvents();
        }

        internal void finishedWorker()
        {
            // A duration at or below 1e-5 counts as failure. A worker removed by
            // CancelPendingThreads, or one whose duration stayed 0, therefore leaves Error true.
            m_bError = m_fDuration <= 1e-5;
            // Clearing the worker is what releases EnsureItemInitialized and
            // EnsureItemInitializedNoProgress from their wait loops.
            m_worker = null;
            firePropertyChanged("IsLoading");
            firePropertyChanged("Error");
        }

        internal void updateDuration(double fDuration)
        {
            // Does not clear m_worker, so IsLoading is raised here but still reads true until
            // finishedWorker runs.
            m_fDuration = fDuration;
            firePropertyChanged("Duration");
            firePropertyChanged("IsLoading");
        }

        public void RefreshSize()
        {
            // Both sizes are read live from the main window's scale value, so raising them is
            // enough to pick up a new scale.
            firePropertyChanged("ImageWidth");
            firePropertyChanged("ImageHeight");
        }

        // ############################################################################
        protected Peru.Uri m_uri;
        protected string m_sLabel;
        protected bool m_bSelected;
        protected double m_fDuration;
        protected bool m_bError;


        // Logging
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        public event PropertyChangedEventHandler PropertyChanged;
    }
    #endregion
}
