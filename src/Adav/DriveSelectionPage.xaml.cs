/*
 * Wizard page where the user picks a disc writer for burning. OnEnter starts autoplay suppression
 * and enumerates drives once. OnEntered clears each drive's cached disc state and starts a
 * 10-second timer that repeats that refresh, and OnLeave stops the timer. CanLeavePage blocks
 * moving forward until the selected drive holds a disc that passes the writable check for the
 * chosen media format, DVD or Blu-ray. The BurningData passed in is shared with other pages and is
 * also the page's binding context.
 */
using System;
using MovieStudio.Adav.classes;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Dialogs;
using MovieStudio.Output.Classes;
using Ash_Lang2.Interop;

namespace MovieStudio.Adav
{
    /// <summary>
    /// Interaktionslogik für DriveSelectionPage.xaml
    /// </summary>
    public partial class DriveSelectionPage : BaseWizardPage, Common.IWizardPage
    {
        /// <summary>
        /// Shared burning state: it holds the drive list and the current selection, and it is the
        /// page's DataContext.
        /// </summary>
        BurningData m_data;
        WizardTitle.WizardTitleData m_wizardTitleData;
        OutputPageData m_outputPageData;
        /// <summary>
        /// Created in OnEntered and stopped and released in OnLeave, so OnLeave must only follow
        /// OnEntered.
        /// </summary>
        System.Windows.Threading.DispatcherTimer m_updateDrivesTimer;

        public DriveSelectionPage(OutputPageData outputPageData, BurningData data, WizardTitle.WizardTitleData wizardTitleData)
            : base(wizardTitleData)
        {
            InitializeComponent();
            m_data = data;
            m_outputPageData = outputPageData;
            m_wizardTitleData = wizardTitleData;
            DataContext = data;
        }

        /// <summary>
        /// Moving back is always allowed. Moving forward requires a selected drive, a disc in it,
        /// and a disc accepted by AdavHandler.CheckWritableDisc. Any of the three failures shows
        /// the same message and keeps the page open.
        /// </summary>
        public override bool CanLeavePage(bool nextPage)
        {
            if (nextPage)
            {
                //check if a drive is selected
                bool bShowNotification = (m_data.SelectedDrive == null);

                if (!bShowNotification)
                {
                    //check if the drive has an disc
                    if (!m_data.SelectedDriveHasDisc)
                    {
                        bShowNotification = true;
                    }
                    else
                    {
                        // Any subtype other than DVD takes the Blu-ray branch below.
                        bool bIsDVD = m_outputPageData.SelectedMediaFormat.MediaFormatSubType == Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.DVD;

                        // Failure is signalled by an exception. Its type and text are discarded
                        // and the disc is treated as unsuitable.
                        try
                        {
                            if (bIsDVD)
                            {
                                AdavHandler.CheckWritableDisc(m_data.SelectedDrive.ADAVDrive, AdavHandler.GetBurnDVDTypes());
                            }
                            else
                            {
                                AdavHandler.CheckWritableDisc(m_data.SelectedDrive.ADAVDrive, AdavHandler.GetBurnBlurayTypes());
                            }
                        }
                        catch (Exception)
                        {
                            bShowNotification = true;
                        }
                    }
                }

                if (bShowNotification)
                {
                    string sCaption = Lang._("MovieStudio.DriveSelectionPage.NoDriveSelected.Caption", "Please select a drive");
                    string sMessage = Lang._("MovieStudio.DriveSelectionPage.NoDriveSelected.Message", "Please select a drive with an empty disc for your project");
                    MessageDialog.Show(sMessage, sCaption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    return false;
                }
            }

            return true;
        }

        override public String HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDSelectDrivePage;
            }
        }

        override public void OnEnter(bool nextPage)
        {
            MovieStudio.Interop.Moviestudio.Instance.StartCancelAutoplay();
            // Drives are enumerated only while the list is empty, so returning to the page keeps
            // the existing list and selection.
            if (m_data.Drives.Count == 0)
            {
                m_data.EnumerateDrives();
            }

            m_wizardTitleData.Title = this.WizardTitle;
            m_wizardTitleData.Description = this.WizardDescription;
        }

        public override void OnEntered(bool nextPage)
        {
            // clear the cache
            for (int i = 0; i < m_data.Drives.Count; i++)
            {
                // Dropping the cached disc state and raising the change notification makes the
                // bound HasDisc value of each drive be read again.
                m_data.Drives[i].ADAVDrive.ClearDisc();
                m_data.Drives[i].FireHasDiscChanged();
            }

            // install a timer which updates the disc-drives every 10s
            m_updateDrivesTimer = new System.Windows.Threading.DispatcherTimer();
            // DispatcherTimer raises Tick on the UI dispatcher, so the handler can touch drive
            // objects and fire change events directly.
            m_updateDrivesTimer.Interval = TimeSpan.FromSeconds(10);
            m_updateDrivesTimer.Tick += new EventHandler(m_updateDrivesTimer_Tick);
            m_updateDrivesTimer.Start();
        }


        /// <summary>
        /// Same refresh as in OnEntered, repeated on every tick so that discs inserted or ejected
        /// while the page is open are noticed.
        /// </summary>
        void m_updateDrivesTimer_Tick(object sender, EventArgs e)
        {
            // clear the cache
            for (int i = 0; i < m_data.Drives.Count; i++)
            {
                m_data.Drives[i].ADAVDrive.ClearDisc();
                m_data.Drives[i].FireHasDiscChanged();
            }
        }

        override public void OnLeave(bool nextPage)
        {
            // remove the timer as we do not need it anymore
            m_updateDrivesTimer.Stop();
            m_updateDrivesTimer = null;

            // Moving forward leaves the autoplay suppression started in OnEnter running; only
            // going back stops it.
            if (!nextPage)
            {
                MovieStudio.Interop.Moviestudio.Instance.StopCancelAutoplay();
            }
        }

        override public string WizardTitle
        {
            get
            {
                return Ash_Lang2.Interop.Lang._("MovieStudio.DriveSelectionPage.Title", "Select disc drive");
            }
        }

        override public string WizardDescription
        {
            get
            {
                return Ash_Lang2.Interop.Lang._("MovieStudio.DriveSelectionPage.Description", "Please select your disc writer and the writing speed for the project.");
            }
        }

        /// <summary>
        /// Set from outside by whatever links the wizard pages together.
        /// </summary>
        public override Common.IWizardPage Next
        {
            get;
            set;
        }

        public override Common.IWizardPage Prev
        {
            get;
            set;
        }
    }
}
