/*
 * Drives the wizard page on which the user picks an output media format from the list in
 * OutputPageData. OnEnter subscribes to the data's change notifications and preselects the format
 * whose TextId was last stored, falling back to the first list entry. OnLeave unsubscribes and
 * stores the chosen TextId again. While the page is shown, each change of SelectedMediaFormat
 * refreshes the navigation control, and CanLeavePage refuses forward navigation without a
 * selection. Next routes DVD formats to the drive selection page and every other format to the
 * profile page.
 */
using System;
using System.ComponentModel;
using Ash_Lang2.Interop;
using MovieStudio.Classes;
using MovieStudio.Controls;
using MovieStudio.Dialogs;
using MovieStudio.Interop.Profile;
using MovieStudio.Output.Classes;

namespace MovieStudio.Output
{
    /// <summary>
    /// Interaction logic for SelectMediaFormatPage.xaml
    /// </summary>
    public partial class SelectMediaFormatPage : BaseWizardPage
    {
        private OutputPageData m_data;

        PropertyChangedEventHandler m_propertyChangedHandler;

        private WizardNavigationControl m_wizardNavigationControl;

        public SelectMediaFormatPage(OutputPageData data, WizardTitle.WizardTitleData wizardTitleData, WizardNavigationControl wizardNavigationControl) : base(wizardTitleData)
        {
            InitializeComponent();
            DataContext = data;
            m_data = data;
            m_wizardNavigationControl = wizardNavigationControl;

            // The handler is created once and kept, so OnEnter and OnLeave add and remove the same
            // delegate; it is attached only while the page is shown.
            m_propertyChangedHandler = new PropertyChangedEventHandler(m_data_PropertyChanged);
        }

        private void m_data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // refresh next button -> user can now pass the wizard
            if (e.PropertyName.Equals("SelectedMediaFormat"))
            {
                m_wizardNavigationControl.UpdateWizardNavigation(this);
                // The button shows the title of whichever page Next now returns, which depends on
                // the new selection; Next must therefore be a BaseWizardPage for this cast.
                m_wizardNavigationControl.NextButtonText = ((BaseWizardPage)Next).WizardTitle;
            }
        }

        /// <summary>
        /// There has to be an output format selected.
        /// </summary>
        /// <returns></returns>
        public override bool CanLeavePage(bool nextPage)
        {
            // Going back is always allowed; only forward navigation needs a selection, and the
            // message dialog tells the user why the page stays.
            if (nextPage && m_data.SelectedMediaFormat == null)
            {
                String sCaption = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectMediaFormatPage.noprofileselected.caption", "Select output profile");
                String sMessage = Ash_Lang2.Interop.Lang._("MovieStudio.Output.SelectMediaFormatPage.noprofileselected.message", "Please select an output profile for your video file.");
                MessageDialog.Show(sMessage, sCaption);
                return false;
            }

            return true;
        }

        public override string HelpTopic
        {
            get
            {
                return GlobalDefines.HelpIDOutputWizardSelectFormatPage;
            }
        }

        Common.IWizardPage _SelectMediaFormatProfilePage;
        public Common.IWizardPage SelectMediaFormatProfilePage
        {
            get { return _SelectMediaFormatProfilePage; }
            set { _SelectMediaFormatProfilePage = value; }
        }

        /// <summary>
        /// The next page of this page.
        /// </summary>
        Common.IWizardPage _DriveSelectionPage;

        public Common.IWizardPage DriveSelectionPage
        {
            get { return _DriveSelectionPage; }
            set { _DriveSelectionPage = value; }
        }

        public override Common.IWizardPage Next
        {
            get
            {
                // show drive selection page only if disc is selected
                if (m_data.SelectedMediaFormat != null && m_data.SelectedMediaFormat.MediaFormatSubType == MediaFormat.MediaFormatSubTypeEnum.DVD)
                {
                    return DriveSelectionPage;
                }

                // Also returned when nothing is selected.
                return SelectMediaFormatProfilePage;
            }
            // Assignments are ignored because the next page is computed from the current
            // selection.
            set { }
        }

        public override void OnEnter(bool nextPage)
        {
            base.OnEnter(nextPage);
            // register selection changed handler to enable next button after selection
            m_data.PropertyChanged += m_propertyChangedHandler;

            // select the last used output profile per default
            var sLastOutputProfile = MainWindow.Instance.LoadString(GlobalDefines.REG_LAST_OUTPUT_PROFILE, "");
            foreach (MediaFormat profile in m_data.MediaFormatList)
            {
                // The first format whose TextId equals the stored name replaces any current
                // selection; without a match, an existing selection is kept.
                if (profile.TextId.Equals(sLastOutputProfile))
                {
                    m_data.SelectedMediaFormat = profile;
                    break;
                }
            }

            // selected the first output format from the list if selected format is null
            if (m_data.SelectedMediaFormat == null)
                m_data.SelectedMediaFormat = m_data.MediaFormatList[0];
        }

        public override void OnEntered(bool nextPage)
        {
        }

        public override void OnLeave(bool nextPage)
        {
            // The name is stored only when a format is selected, so leaving without one keeps the
            // previously stored profile name.
            m_data.PropertyChanged -= m_propertyChangedHandler;

            // save last selected output profile to registry
            if (m_data.SelectedMediaFormat != null)
                MainWindow.Instance.StoreString(GlobalDefines.REG_LAST_OUTPUT_PROFILE, m_data.SelectedMediaFormat.TextId);
        }

        public override Common.IWizardPage Prev
        {
            get;
            set;
        }

        public override string WizardTitle
        {
            get { return Lang._("MovieStudio.Output.SelectMediaFormatPage.Wizard.Title", "Select format"); }
        }

        public override string WizardDescription
        {
            get { return Lang._("MovieStudio.Output.SelectMediaFormatPage.Wizard.Description", "Please select an output format for your video file."); }
        }
    }
}
