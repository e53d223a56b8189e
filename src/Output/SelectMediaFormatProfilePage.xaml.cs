/*
 * Wizard page for choosing an output profile from the shared output data's profile list. On entry
 * it restores the last profile stored under a registry key, falls back to the first profile, and
 * starts listening to the data's property changes. On leave it stops listening and stores the
 * current choice. While it listens, selecting a disabled profile fades a warning in and any other
 * choice fades it out. Next depends on the selected media format: Blu-ray goes to drive selection,
 * and every other format goes to the quality page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using MovieStudio.Interop.Profile;
using MovieStudio.Output.Classes;
using Ash_Lang2.Interop;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Dialogs;
using Common;
namespace MovieStudio.Output
{
    public partial class SelectMediaFormatProfilePage : BaseWizardPage
    {
        public SelectMediaFormatProfilePage(OutputPageData data, WizardTitle.WizardTitleData wizardTitleData)
            : base(wizardTitleData)
        {
            InitializeComponent();
            this.DataContext = data;
            
            this.m_data = data;
            // One handler instance is added in OnEnter and removed in OnLeave, so the page reacts
            // only while it is shown.
            this.m_propertyChangedHandler = new PropertyChangedEventHandler(this.m_data_PropertyChanged);
        }

        void m_data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only profile changes matter here. A null or enabled profile hides the warning, and a
            // disabled one shows it. The storyboards are looked up by key in the page's resources.
            if (e.PropertyName.Equals("SelectedMediaFormatProfile"))
            {
                if (this.m_data.SelectedMediaFormatProfile == null)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutWarning"]);
                }
                else if (this.m_data.SelectedMediaFormatProfile.IsEnabled)
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeOutWarning"]);
                }
                else
                {
                    this.BeginStoryboard((Storyboard)this.Resources["fadeInWarning"]);
                }
            }
        }

        #region Wizard page

        public override bool CanLeavePage(bool nextPage)
        {
            // Only moving forward needs a profile; going back is allowed even when none is
            // selected.
            if (nextPage && (this.m_data.SelectedMediaFormatProfile == null))
            {
                string title = Lang._("MovieStudio.Output.SelectMediaFormatProfilePage.noprofileselected.caption", "Select output profile");
                string message = Lang._("MovieStudio.Output.SelectMediaFormatProfilePage.noprofileselected.message", "Please select an output profile for your project.");
                MessageDialog.Show(message, title);
                return false;
            }
            return true;
        }

        public override string HelpTopic
        {
            get { return GlobalDefines.HelpIDOutputWizardSelectFormatProfilePage; }
        }

        public IWizardPage SelectEncodeQualityPage { get; set; }

        public IWizardPage DriveSelectionPage { get; set; }

        public override IWizardPage Next
        {
            get
            {
                // Chosen on each read from the current media format, so the route follows a format
                // change made on an earlier page. The setter ignores assignments; the two target
                // pages are set through SelectEncodeQualityPage and DriveSelectionPage instead.
                if ((this.m_data.SelectedMediaFormat != null) && (this.m_data.SelectedMediaFormat.MediaFormatSubType == Interop.Profile.MediaFormat.MediaFormatSubTypeEnum.Bluray))
                {
                    return this.DriveSelectionPage;
                }
                return this.SelectEncodeQualityPage; 
            }
            set{}
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);

            // Subscribed before the selection below, so a PropertyChanged raised by that selection
            // already reaches the warning handler.
            this.m_data.PropertyChanged += this.m_propertyChangedHandler;

            string lastFormatProfileTextId = MainWindow.Instance.LoadString(GlobalDefines.REG_LAST_OUTPUT_PROFILE_FORMAT, "");
            // If the stored text id matches no profile, or nothing was stored, the loop leaves the
            // current selection unchanged.
            foreach (Profile p in this.m_data.MediaFormatProfileList)
            {
                if (p.TextId.Equals(lastFormatProfileTextId))
                {
                    this.m_data.SelectedMediaFormatProfile = p;
                    break;
                }
            }

            // Falls back to the first profile, so the list must hold at least one entry at this
            // point.
            if (this.m_data.SelectedMediaFormatProfile == null)
            {
                this.m_data.SelectedMediaFormatProfile = this.m_data.MediaFormatProfileList[0];
            }
        }

        public override void OnEntered(bool nextPage)
        {
        }

        public override void OnLeave(bool nextPage)
        {
            this.m_data.PropertyChanged -= this.m_propertyChangedHandler;

            // Stored only when a profile is selected, so a null choice does not overwrite the
            // remembered one.
            if (this.m_data.SelectedMediaFormatProfile != null)
            {
                MainWindow.Instance.StoreString(GlobalDefines.REG_LAST_OUTPUT_PROFILE_FORMAT, this.m_data.SelectedMediaFormatProfile.TextId);
            }
        }

        public override IWizardPage Prev { get; set; }

        public override string WizardTitle
        {
            get { return Lang._("MovieStudio.Output.SelectMediaFormatProfilePage.Wizard.Title", "Select resolution"); }
        }

        public override string WizardDescription
        {
            get { return Lang._("MovieStudio.Output.SelectMediaFormatProfilePage.Wizard.Description", "Please select a resolution for your video file."); }
        }

        #endregion

        #region Member variables

        private OutputPageData m_data;
        private PropertyChangedEventHandler m_propertyChangedHandler;

        #endregion
    }
}
