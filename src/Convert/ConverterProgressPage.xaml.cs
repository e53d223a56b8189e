/*
 * Runs a wizard page that converts each video in the converter page data, one after another, into
 * the target directory using the selected media format profile, and shows per-item and overall
 * progress. OnEnter resets the counters and starts a one-second DispatcherTimer. OnEntered sums
 * the total duration and starts a background worker whose DoWork first adds a progress item per
 * file on the UI thread and then encodes a snapshot of them in order. The encoder callback raises
 * each item's progress, updates its preview picture and the taskbar, and reports whether to
 * continue. The timer turns finished and in-progress durations into Progress, which also derives
 * elapsed and remaining time. Abort sets a flag read on the worker thread, and RunWorkerCompleted
 * restores the window and moves to the next page or to the aborted page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Common.Wizard;
using MovieStudio.Controls;
using System.ComponentModel;
using Peru;
using System.Collections.ObjectModel;
using MovieStudio.Convert.Classes;
using System.Windows.Threading;
using Common;
using System.Diagnostics;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using MovieStudio.Interop.ItemData;
using MovieStudio.Interop.Video;
using MovieStudio.Interop.VideoPreview;
using MovieStudio.Classes;
using MovieStudio.Classes.AccordionItems;
using MovieStudio.Output.Classes;
using Common.Wizard.Interfaces;
using Ash_Lang2.Interop;
using Uri = Peru.Uri;

namespace MovieStudio.Convert
{
    /// <summary>
    /// Interaction logic for ConverterProgressPage.xaml
    /// </summary>
    public partial class ConverterProgressPage : BaseWizardPage, INotifyPropertyChanged
    {
        private ConverterPageData m_converterPageData = null;
        private OutputPageData m_outputPageData = null;

        /// <summary>
        /// Non-null from OnEntered until RunWorkerCompleted, so it marks a running conversion;
        /// CanLeavePage and Abort both test it.
        /// </summary>
        private AshBackgroundWorker m_worker = null;
        /// <summary>
        /// Written on the UI thread by Abort and read on the worker thread by encodeItem, the
        /// encoder callback and the DoWork loop; cleared in OnEntered and after an abort has been
        /// handled.
        /// </summary>
        private bool m_bAbort = false;

        /// <summary>
        /// Shared by the UI thread (adds, removals, timer sums) and the worker thread (snapshot),
        /// so every access takes a lock on the collection itself.
        /// </summary>
        private ObservableCollection<ConverterProgressItem> m_processedItems = new ObservableCollection<ConverterProgressItem>();

        /// <summary>
        /// Sum of all source durations, computed in OnEntered; the denominator of the overall
        /// percentage.
        /// </summary>
        private double m_fOverallDuration;
        /// <summary>
        /// Total duration of items whose encode has returned, successful or not; grown on the UI
        /// thread as each item is removed from the list.
        /// </summary>
        private double m_fProcessedItemDuration;

        private DispatcherTimer m_timer = null;

        /// <summary>
        /// The wizard and the aborted page are held only through weak references, and the page is
        /// its own DataContext so the XAML binds to the properties below.
        /// </summary>
        public ConverterProgressPage(ConverterPageData converterPageData, OutputPageData outputPageData, Common.Wizard.Interfaces.IWizard wizard, IWizardPage onAbortedPage)
            : base(null)
        {
            InitializeComponent();
            m_wizard = new WeakReference(wizard);
            m_onAbortedPage = new WeakReference(onAbortedPage);
            m_outputPageData = outputPageData;
            m_converterPageData = converterPageData;
            m_fProgress = 0.0;
            m_fCurrentTimeSeconds = 0.0;
            m_fRemainingTimeSeconds = 0.0;
            m_fOverallDuration = 0.0;
            m_fProcessedItemDuration = 0.0;
            this.DataContext = this;
        }

        private static ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private static Random rand = new Random();

        public ObservableCollection<ConverterProgressItem> ProcessedItems
        {
            get { return m_processedItems; }
        }

        private double m_fCurrentTimeSeconds;
        public double CurrentTimeSeconds
        {
            get { return m_fCurrentTimeSeconds; }
            set 
            {
                m_fCurrentTimeSeconds = value;
                firePropertyChanged("CurrentTimeSeconds");
            }
        }
        private double m_fRemainingTimeSeconds;
        public double RemainingTimeSeconds
        {
            get { return m_fRemainingTimeSeconds; }
            set
            {
                m_fRemainingTimeSeconds = value;
                firePropertyChanged("RemainingTimeSeconds");
            }
        }

        private double m_fProgress;
        public double Progress
        {
            get
            {
                return m_fProgress;
            }
            set
            {
                m_fProgress = value;

                // Elapsed seconds since OnEntered stamped m_nEncodingStartTime; TimeMillis is in
                // milliseconds, hence the division.
                double fCurrentTimeSeconds = (TimeManager.TimeMillis - m_nEncodingStartTime) / 1000.0;
                double fRemainingTimeSeconds = 0;
                // The remaining time stays 0 for the first 60 seconds and while no progress is
                // reported, then is extrapolated linearly. For example, 120 s elapsed at 25 % gives
                // 120 / 25 * 100 - 120 = 360 s left.
                if (fCurrentTimeSeconds > 60.0 && m_fProgress > 0.0)
                {
                    fRemainingTimeSeconds = ((fCurrentTimeSeconds / m_fProgress) * 100.0) - fCurrentTimeSeconds;
                }

                this.CurrentTimeSeconds = fCurrentTimeSeconds;
                this.RemainingTimeSeconds = fRemainingTimeSeconds;
                firePropertyChanged("Progress");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void firePropertyChanged(string sName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(sName));
            }
        }

        public override bool CanLeavePage(bool nextPage)
        {
            // Leaving the page is refused while a worker exists; RunWorkerCompleted clears it
            // before navigating.
            return m_worker == null;
        }

        public override string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDConverterProgressPage;
            }
        }

        public override IWizardPage Next
        {
            get;
            set;
        }

        public override IWizardPage Prev
        {
            get;
            set;
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Counters are reset and the timer restarted only when the page is entered forward.
            if (nextPage)
            {
                m_fProgress = 0.0;
                m_fCurrentTimeSeconds = 0.0;
                m_fRemainingTimeSeconds = 0.0;
                m_fOverallDuration = 0.0;
                m_fProcessedItemDuration = 0.0;

                this.Wizard.HideNavigationControl(true);
                this.Wizard.HideTitle(true);

                // The old timer is stopped so two timers never tick into the same Progress.
                if (m_timer != null)
                {
                    m_timer.Stop();
                }
                m_timer = new System.Windows.Threading.DispatcherTimer();
                m_timer.Interval = TimeSpan.FromSeconds(1);
                m_timer.Tick += new EventHandler(m_timer_Tick);
                m_timer.Start();
            }
        }

        /// <summary>
        /// Overall progress is finished duration plus each listed item's share of its own duration.
        /// Example: 60 s finished, one 40 s item at 50 % gives 80 s; with 200 s overall, Progress
        /// becomes 40.
        /// </summary>
        void m_timer_Tick(object sender, EventArgs e)
        {
            double fDuration = m_fProcessedItemDuration;
            lock (m_processedItems)
            {
                foreach (ConverterProgressItem converterProgressItem in m_processedItems)
                {
                    fDuration += (converterProgressItem.Progress / 100.0) * converterProgressItem.Item.Duration;
                }
            }

            // With no files or only zero durations the overall total is 0, and Progress is left
            // unchanged instead of dividing by zero.
            if (m_fOverallDuration > 0.0)
            {
                this.Progress = (fDuration / m_fOverallDuration) * 100.0;
            }
        }

        /// <summary>
        /// Runs on the worker thread and blocks until Encode returns for this one item.
        /// </summary>
        private void encodeItem(ConverterProgressItem progressItem)
        {
            if (m_bAbort)
            {
                return;
            }
            VideoPreviewItem videoPreviewItem = progressItem.Item;

            double fAspectRatio = (double)videoPreviewItem.Width / (double)videoPreviewItem.Height;
            // Bitrate is chosen for 16:9 when the ratio is within 0.2 of 1.778: 1920x1080 gives
            // 1.778 and counts, 4:3 gives 1.333 and does not. A zero height gives an infinite or
            // NaN ratio, which fails the test.
            bool b16by9 = Math.Abs(fAspectRatio - (16.0 / 9.0)) < 0.2;
            var bitrateCalculatorResult = m_outputPageData.GetBitrateCalculatorResult(b16by9,
                videoPreviewItem.FrameRateNum, videoPreviewItem.FrameRateDen, videoPreviewItem.Duration, m_outputPageData.SelectedQuality);

            string filename = videoPreviewItem.Uri.Filename;
            // Drops as many trailing characters as the source's FileExtension has, to get the base
            // name.
            string filenameWithoutExtension = filename.Substring(0, filename.Length - videoPreviewItem.Uri.FileExtension.Length);

            Uri newVideoFileUri;
            int nSuffixIndex = 0;
            StringBuilder newVideoFilename;
            // Picks the first target name not yet on disk: "name.ext", then "name (1).ext", "name
            // (2).ext" and so on; existence is checked only here, when the name is chosen.
            do
            {
                newVideoFilename = new StringBuilder();
                newVideoFilename.Append(filenameWithoutExtension);
                if (nSuffixIndex > 0)
                {
                    newVideoFilename.Append(" (").Append(nSuffixIndex).Append(")");
                }
                newVideoFilename.Append(".").Append(m_outputPageData.SelectedMediaFormatProfile.Extension);
                newVideoFileUri = new Uri(m_outputPageData.TargetDirectoryURI, new Uri(newVideoFilename.ToString()));

                nSuffixIndex++;
            } while (Peru.System.FileExists(newVideoFileUri));

            // The encoder takes a list of item data, so the single source video is wrapped in a
            // one-element list.
            VideoItemData videoItemData = new VideoItemData();
            videoItemData.Init(videoPreviewItem.Uri, videoPreviewItem.Duration);

            List<ItemData> videoItemDatas = new List<ItemData>();
            videoItemDatas.Add(videoItemData);

            // The encoder carries its progress item, which lets the callback reach it by casting
            // the encoder back.
            var encoder = new ConverterVideoEncoder(progressItem);
            encoder.VideoEncoderCallback += new VideoEncoder.VideoEncoderCallbackEvent(encoder_VideoEncoderCallback);

            bool bSuccess = encoder.Encode(videoItemDatas, newVideoFileUri,
                m_outputPageData.SelectedMediaFormatProfile.Video, m_outputPageData.SelectedMediaFormatProfile.Audio,
                bitrateCalculatorResult, videoPreviewItem.FrameRateNum, videoPreviewItem.FrameRateDen);

            // Once Encode returns, the UI thread adds the item's full duration to the finished
            // total and removes the item, so the timer counts it through m_fProcessedItemDuration
            // instead of through its progress.
            this.Dispatcher.BeginInvoke(new Action<ConverterProgressItem>((_progressItem) =>
            {
                m_fProcessedItemDuration += _progressItem.Item.Duration;
                lock (m_processedItems)
                {
                    m_processedItems.Remove(_progressItem);
                }
            }), progressItem);

            // A failed item does not stop the loop; the flag set here also makes
            // RunWorkerCompleted treat a later abort as an ordinary finish.
            if (!bSuccess)
            {
                log.Error("could not encode file " + videoPreviewItem.Uri);
                m_outputPageData.ErrorDuringEncode = true;
            }
        }

        /// <summary>
        /// Called by the encoder while Encode runs; its result becomes false as soon as an abort
        /// was requested.
        /// </summary>
        private bool encoder_VideoEncoderCallback(VideoEncoder encoder, VideoEncoderProgress progress)
        {
            ConverterVideoEncoder converterVideoEncoder = (ConverterVideoEncoder)encoder;

            // Progress arrives as a fraction and is stored as a percentage, e.g. 0.42 becomes 42;
            // the check keeps the item's value from ever going down.
            double fProgress = progress.Progress * 100.0;
            if (converterVideoEncoder.Item.Progress < fProgress)
            {
                converterVideoEncoder.Item.Progress = fProgress;
            }

            if (progress.Picture != null)
            {
                // The bitmap is frozen when possible so the UI thread can use it although it was
                // created here, and the native picture is disposed once converted.
                converterVideoEncoder.Item.ProgressImage = progress.Picture.CreateBitmapSource();
                if (converterVideoEncoder.Item.ProgressImage.CanFreeze)
                {
                    converterVideoEncoder.Item.ProgressImage.Freeze();
                }
                progress.Picture.Dispose();
            }
            // The taskbar value takes the raw 0 to 1 fraction of the current item, not the overall
            // progress.
            this.Dispatcher.BeginInvoke(new Action<double>((fProgress2) => {
                MainWindow.Instance.TaskbarItemInfo.ProgressValue = fProgress2;
 }), progress.Progress);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            return !m_bAbort;
        }

        long m_nEncodingStartTime;
        public override void OnEntered(bool nextPage)
        {
            // Abort and error flags are cleared before a new run starts.
            m_bAbort = false;
            m_outputPageData.ErrorDuringEncode = false;

            // A worker left from an earlier entry is asked to cancel and dropped before a new one
            // is created.
            if (m_worker != null)
            {
                m_worker.CancelAsync();
            }
            m_worker = null;

            m_fOverallDuration = 0.0;
            foreach (VideoPreviewItem videopreviewItem in m_converterPageData.Files)
            {
                m_fOverallDuration += videopreviewItem.Duration;
            }

            // Start stamp for the elapsed and remaining time computed in Progress.
            m_nEncodingStartTime = TimeManager.TimeMillis;

            if (MainWindow.Instance.WindowMainMenu != null)
            {
                // The main menu stays disabled until RunWorkerCompleted re-enables it.
                MainWindow.Instance.WindowMainMenu.IsEnabled = false;
            }

            m_worker = new AshBackgroundWorker();
            m_worker.WorkerSupportsCancellation = true;
            m_worker.DoWork += new System.ComponentModel.DoWorkEventHandler(m_worker_DoWork);
            m_worker.RunWorkerAsync();
            m_worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(m_worker_RunWorkerCompleted);

            MainWindow.Instance.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
            MainWindow.Instance.TaskbarItemInfo.ProgressValue = 0.0;
        }

        private readonly WeakReference m_wizard;
        /// <summary>
        /// Returns null once the wizard has been garbage collected, since only a weak reference is
        /// kept.
        /// </summary>
        private IWizard Wizard
        {
            get
            {
                return (IWizard)m_wizard.Target;
            }
        }

        private readonly WeakReference m_onAbortedPage;
        private IWizardPage OnAbortedPage
        {
            get
            {
                return (IWizardPage)m_onAbortedPage.Target;
            }
        }

        /// <summary>
        /// Runs after DoWork ends, whether it finished, broke off on abort or hit failed items.
        /// </summary>
        void m_worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (MainWindow.Instance.WindowMainMenu != null)
            {
                MainWindow.Instance.WindowMainMenu.IsEnabled = true;
            }
            MainWindow.Instance.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            MainWindow.Instance.TaskbarItemInfo.ProgressValue = 0.0;

            // It is treated as a user abort only when no encode error occurred; with an error the
            // wizard goes to the next page as on success.
            bool bIsAbort = m_bAbort && !m_outputPageData.ErrorDuringEncode;

            m_worker = null;

            if (bIsAbort)
            {
                m_bAbort = false;

                Progress = 0.0;
                m_processedItems.Clear();
                CurrentTimeSeconds = 0.0;
                RemainingTimeSeconds = 0.0;

                string title = Lang._("MovieStudio.Convert.ConverterProgresPage.AbortedByUser.Title", "Process aborted");
                string message = Lang._("MovieStudio.Convert.ConverterProgressPage.AbortedByUser.Message", "The process was aborted successfully.");
                Dialogs.MessageDialog.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Information);
                this.Wizard.ShowNavigationControl(true);
                this.Wizard.ShowTitle(true);

                // Next is swapped to the aborted page only for this NextPage call and then
                // restored, so a later forward step uses the regular next page.
                IWizardPage nextPage = this.Next;
                this.Next = this.OnAbortedPage;
                this.Wizard.NextPage();
                this.Next = nextPage;
                return;
            }

            this.Wizard.NextPage();
        }

        /// <summary>
        /// Runs on the worker thread; the list is filled completely before any encoding starts.
        /// </summary>
        void m_worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            int i = 0;
            foreach (VideoPreviewItem videoPreviewItem in m_converterPageData.Files)
            {
                ConverterProgressItem progressItem = new ConverterProgressItem();
                progressItem.Item = videoPreviewItem;
                progressItem.ProgressImage = videoPreviewItem.PreviewImage;
                progressItem.Progress = 0.0;

                // Invoke waits, so each item is in the UI-owned collection before the next one is
                // made.
                this.Dispatcher.Invoke(new Action<ConverterProgressItem>((_progressItem) =>
                {
                    lock (m_processedItems)
                    {
                        m_processedItems.Add(_progressItem);
                    }
                }), progressItem);

                // Only the first five items are delayed by 200 ms, at most one second in all.
                if (i < 5)
                {
                    System.Threading.Thread.Sleep(200); // sleep a bit for the cool animation
                }
                i++;
            }

            ConverterProgressItem[] processedItems;
            // Encoding walks an array copy because the UI thread removes items from the collection
            // as each one finishes.
            lock (m_processedItems)
            {
                processedItems = m_processedItems.ToArray();
            }

            foreach (ConverterProgressItem converterProgressItem in processedItems)
            {
                this.encodeItem(converterProgressItem);
                // The flag is checked after each item, so items after an abort are never encoded.
                if (m_bAbort)
                {
                    break;
                }
            }
        }

        public override void OnLeave(bool nextPage)
        {
            // Stops progress updates when the page is left; OnEnter creates a new timer.
            if (m_timer != null)
            {
                m_timer.Stop();
            }
            m_timer = null;
        }

        /// <summary>
        /// While a worker runs the user must confirm; Yes sets the flag and returns true, No
        /// returns false. Without a worker the flag is set at once, with no prompt, and true is
        /// returned.
        /// </summary>
        public bool Abort()
        {
            if (m_worker != null)
            {
                string title = Lang._("MovieStudio.ConvertWizard.Abort.Title", "Abort the process?");
                string message = Lang._("MovieStudio.ConvertWizard.Abort.Message", "Abort the process and go back to the start page? Any unsaved data will be lost.");
                if (Dialogs.MessageDialog.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    m_bAbort = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                m_bAbort = true;
                return true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The result of Abort is not used here.
            this.Abort();
        }

        public override string WizardTitle
        {
            get { return Lang._("MovieStudio.ConverterProgressPage.produceProject", "Produce project"); }
        }
        public override string WizardDescription
        {
            get { return string.Empty; }
        }
    }
}
