/*
 * Runs a project encode as a wizard page and shows its progress. On forward entry, OnEntered
 * disables the main menu, resets taskbar progress, gets an encoder from the factory, hooks its
 * progress and finish callbacks, records the start time and starts it. Progress reports are passed
 * to the UI thread with Dispatcher.BeginInvoke and written into the bound data context. The value
 * each report returns to the encoder turns false once Abort has set m_bAborted. The finish
 * callback restores the menu and taskbar, then either confirms the abort and goes to the aborted
 * page or records whether encoding failed and advances.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;
using Common.Wizard.Interfaces;
using MovieStudio.Dialogs;
using MovieStudio.Adav;
using MovieStudio.Adav.classes;
using MovieStudio.Classes;
using MovieStudio.Output.Classes;
using System.Windows.Media.Imaging;
using MovieStudio.Controls;


namespace MovieStudio.Output
{
    /// <summary>
    /// Interaction logic for EncoderProgressPage.xaml
    /// </summary>
    public partial class EncoderProgressPage : MovieStudio.Controls.BaseWizardPage
    {
        private OutputPageData m_data;
        private BurningData m_burningData;
        private bool m_bAborted;
        private IProjectEncoder m_encoder;
        /// <summary>
        /// Held as WeakReference, so the page does not keep the wizard or the abort page alive.
        /// Target is null once either is collected.
        /// </summary>
        private WeakReference m_wizard;
        private WeakReference m_onAbortedPage;
        /// <summary>
        /// Milliseconds from Peru.TimeManager.TimeMillis at the moment encoding started, used to
        /// work out elapsed time in each report.
        /// </summary>
        private long m_nEncodingStartTime;

        /// <summary>
        /// Bound as DataContext. Its properties are set only inside Dispatcher callbacks, that is,
        /// on the UI thread.
        /// </summary>
        private EncoderPageDataContext encoderPageDataContext = new EncoderPageDataContext();

        public EncoderProgressPage(OutputPageData data, BurningData burningData, Common.Wizard.Interfaces.IWizard wizard, Common.IWizardPage onAbortedPage)
            : base(null)
        {
            InitializeComponent();
            this.m_data = data;
            this.m_burningData = burningData;
            this.m_wizard = new WeakReference(wizard);
            this.m_onAbortedPage = new WeakReference(onAbortedPage);
            this.m_bAborted = false;

            this.DataContext = encoderPageDataContext;                        
        }

        private void encoderPageDataContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// The page never blocks leaving. Forward movement is started by the finish callback
        /// through Wizard.NextPage.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            return true;
        }

        public override string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDOutputWizardProgressPage;
            }
        }

        /// <summary>
        /// Swapped for the abort page for a moment during an abort and restored right after.
        /// </summary>
        public override Common.IWizardPage Next { get; set; }

        private Common.IWizardPage OnAbortedPage
        {
            get
            {
                return (Common.IWizardPage)(this.m_onAbortedPage.Target);
            }
        }

        private IWizard Wizard
        {
            get
            {
                return ((Common.Wizard.Interfaces.IWizard)m_wizard.Target);
            }
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            if (nextPage)
            {
                // Navigation and title are hidden only on forward entry, so while encoding the
                // page is left only when the finish callback calls NextPage.
                this.Wizard.HideNavigationControl(true);
                this.Wizard.HideTitle(true);
            }
        }
        
        public override void OnEntered(bool nextPage)
        {
            // m_encoder is cleared only in the finish callback, so entering again while an encode
            // is still running throws.
            if (this.m_encoder != null)
            {
                throw new Exception("encoder object already generated");
            }
            if (nextPage)
            {
                MainWindow.Instance.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                MainWindow.Instance.TaskbarItemInfo.ProgressValue = 0;
                if (MainWindow.Instance.WindowMainMenu != null)
                    MainWindow.Instance.WindowMainMenu.IsEnabled = false;

                // The encoder is created only on forward entry. Entering from a later page starts
                // no new encode.
                this.m_encoder = Classes.EncoderProgressFactory.CreateEncoder(this.m_data, this.m_burningData);
                m_encoder.VideoEncoderCallback += new ProjectEncoder.EncodingProgress(m_encoder_VideoEncoderCallback);
                m_encoder.FinishedEncodingCallback += new ProjectEncoder.FinishedEncodingCallbackEvent(m_encoder_FinishedEncodingCallback);
                // Elapsed time in every progress report is measured from this point, set before
                // StartEncoder because reports come from the encoder thread it starts.
                m_nEncodingStartTime = Peru.TimeManager.TimeMillis;
                m_encoder.StartEncoder();
            }
        }

        void m_encoder_FinishedEncodingCallback(bool bSuccess)
        {
            // Cleared at once, on the calling thread, so a later Abort takes the branch without a
            // confirmation dialog and OnEntered can create a new encoder.
            m_encoder = null;
            this.Dispatcher.BeginInvoke(new Action<bool>((bSuccess2) =>
            {
                if (MainWindow.Instance.WindowMainMenu != null)
                    MainWindow.Instance.WindowMainMenu.IsEnabled = true;
                MainWindow.Instance.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
                if (this.m_bAborted)
                {
                    // The flag is reset so that a later encode on this page does not start out
                    // aborted.
                    this.m_bAborted = false;

                    // Reset UI progress
                    encoderPageDataContext.EncoderProgress = 0;
                    encoderPageDataContext.PreviewImage = null;
                    encoderPageDataContext.CurrentTimeSeconds = 0;
                    encoderPageDataContext.RemainingTimeSeconds = 0;

                    // inform the user about successfull abort
                    String sCaption = Lang._("MovieStudio.Output.EncoderProgressPage.AbortedByUser.Title", "Process aborted");
                    String sMessage = Lang._("MovieStudio.Output.EncoderProgressPage.AbortedByUser.Message", "The process was aborted successfully.");
                    MessageDialog.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Information);

                    // navigate to the abort page
                    Common.IWizardPage prevNext = this.Next; // save the actual next page
                    this.Next = this.OnAbortedPage;
                    this.Wizard.NextPage(); // call next page witch is the one to navigate to after abort
                    // Restoring Next right after navigating means later forward moves use the
                    // normal next page again.
                    this.Next = prevNext;  // restore the old next page
                    return;
                }
                // Set before NextPage so the page that follows can read whether the encode failed.
                this.m_data.ErrorDuringEncode = !(bSuccess2);
                this.Wizard.NextPage();
            }), bSuccess);
        }

        private delegate void OnProgressDelegate(BitmapSource picture, double fProgress, double fTimeElapsed, double fTimeRemaining, ProjectEncoder.EncoderPhase phase);
        
        /// <summary>
        /// Returns the negation of m_bAborted on every report, so after a confirmed abort each
        /// later report answers false.
        /// </summary>
        bool m_encoder_VideoEncoderCallback(IProjectEncoder encoder, BitmapSource picture, double fProgress)
        {
            double fTimeElapsed = (Peru.TimeManager.TimeMillis - m_nEncodingStartTime) / 1000.0;            
            double fTimeRemaining = 0;
            // No estimate is shown during the first 60 seconds or while progress is 0, so remaining
            // time stays 0. Example: 90 s elapsed at progress 0.25 gives 90 / 0.25 - 90 = 270 s
            // remaining.
            if (fTimeElapsed > 60 && fProgress > 0)
            {
                // fTimeElapsed / fProgress estimates the total run time, and subtracting the
                // elapsed part leaves the time still to go.
                fTimeRemaining = (fTimeElapsed / fProgress) - fTimeElapsed;                
            }

            // The picture is made on the encoder thread, so it is frozen for the UI thread.
            if (picture != null && picture.CanFreeze)
                picture.Freeze();

            // Values are passed as arguments rather than read later. Phase is read from the
            // encoder here, on the reporting thread.
            this.Dispatcher.BeginInvoke(new OnProgressDelegate((picture2, fProgress2, fTimeElapsed2, fTimeRemaining2, phase) =>
                {
                    encoderPageDataContext.CurrentTimeSeconds = fTimeElapsed2;
                    encoderPageDataContext.RemainingTimeSeconds = fTimeRemaining2;
                    // The fraction from the encoder is shown as a percent on the page and kept as
                    // a 0..1 fraction for the taskbar. For example, 0.25 shows as 25.
                    encoderPageDataContext.EncoderProgress = fProgress2 * 100;
                    // A report without a picture keeps the previous preview image.
                    if (picture2 != null)
                        encoderPageDataContext.PreviewImage = picture2;
                    MainWindow.Instance.TaskbarItemInfo.ProgressValue = fProgress2;

                    encoderPageDataContext.Phase = phase;
                }), picture, fProgress, fTimeElapsed, fTimeRemaining, encoder.Phase);
                
            
            return !m_bAborted;
        }

        public override void OnLeave(bool nextPage)
        {
        }

        public override Common.IWizardPage Prev { get; set; }

        private void AbortButton_Click(object sender, RoutedEventArgs e)
        {
            this.Abort();
        }

        /// <summary>
        /// Aborts the encoding
        /// </summary>
        /// <returns></returns>
        public bool Abort()
        {
            // With an encoder running, the user must confirm; answering No leaves it running and
            // returns false. The flag only takes effect through the next progress report. With no
            // encoder, the flag is set at once and true is returned without asking.
            if (m_encoder != null)
            {
                String sCaption = Lang._("MovieStudio.ConvertWizard.Abort.Title", "Abort the process?");
                String sMessage = Lang._("MovieStudio.ConvertWizard.Abort.Message", "Abort the process and go back to the start page? Any unsaved data will be lost.");
                if (MessageDialog.Show(sMessage, sCaption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    m_bAborted = true;
                    return true;
                }
                return false;
            }
            else
            {
                this.m_bAborted = true;
                return true;
            }
        }

        public override string WizardTitle
        {
            get
            {
                return Lang._("MovieStudio.EncoderProgressPage.Title", "Produce project");
            }
        }

        public override string WizardDescription
        {
            get
            {
                // The page has no description line under its title.
                return string.Empty;
            }
        }
    }
}
